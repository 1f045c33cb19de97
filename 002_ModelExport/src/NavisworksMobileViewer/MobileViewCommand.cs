/*
 * Handles the commands of a Navisworks ribbon tab. The tab and its buttons are declared through
 * plug-in attributes, and Navisworks calls ExecuteCommand with the name of the clicked command.
 * That name is compared with strings fetched by offset from StringTable. One match runs the
 * licence call again and then exports the active document through NavisworksExporter; the other
 * two open the Help or Instructions window modally. CanExecuteCommand and CanExecuteRibbonTab keep
 * every button and the tab available, and TryShowCommandHelp opens a path built from the plug-in's
 * folder.
 */
#region Namespaces
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using VWChecker;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.ComApi;
using System.Windows;
using System.Diagnostics;
using UserInterface;
using ModelExport;
using CommonFiles;
using ResourceStrings;

#endregion

namespace NavisworksMobileViewer
{
    /// <summary>
    /// The MobileViewCommand class implements the commands of the
    /// mobile view ribbon tab.
    /// </summary>
    [Plugin("ADNRibbonMobile", "ADSK",
         DisplayName = "TalveLio Mobile")]
    [RibbonLayout("Navisworks_Mobile_Viewer.xaml")]
    [Autodesk.Navisworks.Api.Plugins.Command("ID_Button_Mobile")]
    [Autodesk.Navisworks.Api.Plugins.Command("ID_Button_Instructions")]
    [Autodesk.Navisworks.Api.Plugins.Command("ID_Button_Help")]
    [Strings("Navisworks_Mobile_Viewer.name")]
    [RibbonTab("ID_CustomTab_Mobile", DisplayName = "Convert for Mobile View",
        LoadForCanExecute = true)]
    class MobileViewCommand : CommandHandlerPlugin
    {
        bool extIsActive = false;
        bool isLicenced = false;

        /// <summary>
        /// The constructor checks the licence at startup.
        /// </summary>

        public MobileViewCommand()
        {
            // Runs the licence routine once when Navisworks creates the plug-in, passing the
            // application and product enum names as strings.
            VWLicense.License(ProductInfocs.AppliactionName.Navisworks.ToString(), ProductInfocs.ProductName.Mobile.ToString());
        }

 
        /// <summary>
        /// The ExecuteCommand method determines what will happen when user
        /// clicks the command button in the ribbon.
        /// </summary>
        public override int ExecuteCommand(string name, params string[] parameters)

        {
            try
            {
                // Command names are not literals here; each branch compares against a string
                // looked up by offset, so a name that matches no branch falls through and the
                // method still returns 0.
                if (name == GetResourceString(0))
                {
                    // The licence routine is called again right before each export, not only at
                    // construction.
                    VWLicense.License(ProductInfocs.AppliactionName.Navisworks.ToString(), ProductInfocs.ProductName.Mobile.ToString());
                    new NavisworksExporter().ExportActiveDocument();
                }

                else if (name == GetResourceString(36))
                {
                    UserInterface.Help help = new UserInterface.Help(false);
                    help.ShowDialog();
                }

                else if(name == GetResourceString(68))
                {
                    Instructions instructions = new Instructions();
                    instructions.ShowDialog();
                }

            }
            catch (Exception)
            {
                // Any exception from licensing, export or the dialogs ends up here and is shown as
                // one fixed message box text; the exception itself is discarded.
                System.Windows.Forms.MessageBox.Show(GetResourceString(116));
            }
            return 0;
        }

        /// <summary>
        /// The CanExecuteCommand method sets the button status:
        /// always visible and enabled, never checked.
        /// </summary>
        public override CommandState CanExecuteCommand(string name)
        {
            CommandState csOut = new CommandState();

            csOut.IsVisible = true;
            csOut.IsEnabled = true;
            csOut.IsChecked = false;
            return csOut;
        }

        public override bool TryShowCommandHelp(string commandName)
        { 
            try
            {
              string fileLocMobile = Assembly.GetExecutingAssembly().Location;
              string pluginDirMobile = Path.GetDirectoryName(fileLocMobile);

              // Moves one folder above the assembly's folder and appends a looked-up string
              // directly, so that string must begin with a path separator to form a valid path.
              pluginDirMobile = Directory.GetParent(pluginDirMobile).ToString() + GetResourceString(244);

                if (!string.IsNullOrEmpty(pluginDirMobile))
                {
                    Process.Start(pluginDirMobile);
                }

            }
            catch { }
            // Returns true whether or not the process started, because any failure above is
            // swallowed.
            return true;
        }
        public override bool CanExecuteRibbonTab(string ribbonTab)
        {
            return true;
        }

        /// <summary>
        /// Resolves a resource string by numeric offset; every command name and message in this
        /// class comes through here.
        /// </summary>
        private static string GetResourceString(int offset)
        {
            return (string)StringTable.y7VBgqvcQ(offset);
        }
    }
}
