/*
 * Adds a Navisworks ribbon tab with three buttons: export for mobile viewing, help, and
 * instructions. ExecuteCommand routes each button id to its action, CanExecuteCommand keeps every
 * button enabled, and TryShowCommandHelp opens a compiled help file kept one folder above the
 * plugin.
 */
using Autodesk.Navisworks.Api.Plugins;
using System;
using System.Reflection;
using System.Windows.Forms;
using CommonFiles.ProductInfocs;
using VWChecker;
using UserInterface;
using ModelExport;
using System.IO;

namespace NavisworksMobileViewer
{
    [Plugin("ADNRibbonMobile", "ADSK", DisplayName = "VisionWorkplace Mobile")]
    [Strings("Navisworks_Mobile_Viewer.name")]
    [RibbonLayout("Navisworks_Mobile_Viewer.xaml")]
    [RibbonTab("ID_CustomTab_Mobile", DisplayName = "Convert for Mobile View", LoadForCanExecute = true)]
    [Command("ID_Button_Mobile")]
    [Command("ID_Button_Help")]
    [Command("ID_Button_Instructions")]
    class MobileViewerCommand : CommandHandlerPlugin
    {
        bool isLicenced;
        bool isRSInstalled;
        /// <summary>
        /// The licence call runs when Navisworks constructs the plugin and runs again before every
        /// export.
        /// </summary>
        public MobileViewerCommand()
        {
            var appName = AppliactionName.NavisworksMobile;
            VWLicense.License(appName.ToString(), ProductName.VM2019.ToString());
        }

        public override int ExecuteCommand(string name, params string[] parameters)
        {
            try 
            {
                // Ids not matched here fall through and do nothing.
                if(name == "ID_Button_Mobile") 
                {
                    VWLicense.License(AppliactionName.NavisworksMobile.ToString(), ProductName.VM2019.ToString());
                    new ModelExporter().PromptAndExport();
                } else if(name == "ID_Button_Help") 
                {
                    new UserInterface.Help(false).ShowDialog();
                } else if(name == "ID_Button_Instructions") 
                {
                    new Instructions().ShowDialog();
                }
            } 
            catch(Exception e) 
            { 
                // Any exception from licensing, export or a dialog is shown to the user instead of
                // reaching Navisworks.
                MessageBox.Show(e.Message, "Exception");
            }
            // Returns 0 whether the command succeeded, failed or was unknown.
            return 0;
        }


        /// <summary>
        /// The name is ignored, so no button is ever greyed out.
        /// </summary>
        public override CommandState CanExecuteCommand(string name)
        {
            CommandState state = new CommandState();
            state.IsVisible = true;
            state.IsEnabled = true;
            state.IsChecked = false;
            return state;
        }

        public override bool TryShowCommandHelp(string name)
        {
            try
            {
                // For an assembly in Plugins/Mobile, this gives
                // Plugins/Resources/NavisworksMobile.chm.
                var helpPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "/Resources/NavisworksMobile.chm";
                if (!string.IsNullOrEmpty(helpPath))
                {
                    // Opens the file with its associated viewer, and any error, such as a missing
                    // file, is swallowed.
                    System.Diagnostics.Process.Start(helpPath);
                }
            }
            catch {
                //swallow problematic exceptions
            }          
            // Reports the help as handled even when opening it failed.
            return true;
        }

        public override bool CanExecuteRibbonTab(string name)
        {
            return true;
        }
    }
}
