/*
 * Registers a Navisworks ribbon plugin with three commands and dispatches them by id. The mobile
 * button exports the current model through SceneExporter, and the help and instructions buttons
 * open modal dialogs. VWLicense.License is called with the application and product names once when
 * the handler is built and again before each export. Every command is reported visible and
 * enabled, the ribbon tab is always available, and F1 help opens a PDF manual from the parent of
 * the assembly folder.
 */
using System;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.Plugins;
using System.Windows.Forms;
using System.IO;
using Autodesk.Navisworks.Api;
using System.Reflection;
using System.Diagnostics;
using IO = System.IO;

namespace MobileViewer
{
    /// <summary>
    /// The command ids declared here must match the strings compared in ExecuteCommand; an id that
    /// matches none does nothing and still returns 0.
    /// </summary>
    [Plugin("ADNRibbonMobile", "ADSK", DisplayName = "TalveLio Mobile")]
    [RibbonTab("ID_CustomTab_Mobile", DisplayName = "Convert for Mobile View", LoadForCanExecute = true)]
    [Command("ID_Button_Mobile")]
    [Command("ID_Button_Help")]
    [Command("ID_Button_Instructions")]
    [Strings("Navisworks_Mobile_Viewer.name")]
    [RibbonLayout("Navisworks_Mobile_Viewer.xaml")]

    class MobileViewerCommand : CommandHandlerPlugin
    {
        bool isSelected = false;
        bool _isPanelShown = false;

        #region CommandHandlerPlugin
        public MobileViewerCommand()
        {
            CommonFiles.ProductInfocs.AppliactionName AppCheck = CommonFiles.ProductInfocs.AppliactionName.VMNWExporter;
            // The enum values are passed as their names through ToString.
            VWChecker.VWLicense.License(AppCheck.ToString(), CommonFiles.ProductInfocs.ProductName.Mobile.ToString());
        }

        public override int ExecuteCommand(string commandId, params string[] parameters)
        {
            CommonFiles.ProductInfocs.AppliactionName AppCheck = CommonFiles.ProductInfocs.AppliactionName.VMNWExporter;

            try
            {
                if(commandId == "ID_Button_Mobile")
                {
                    VWChecker.VWLicense.License(AppCheck.ToString(), CommonFiles.ProductInfocs.ProductName.Mobile.ToString());

                    NavisworksExporter.SceneExporter exporter = new NavisworksExporter.SceneExporter();
                    exporter.ExportModel();
                }
                else if(commandId == "ID_Button_Help")
                {
                    UserInterface.Help help = new UserInterface.Help(false);

                    help.ShowDialog();
                }
                else if(commandId == "ID_Button_Instructions")
                {
                    UserInterface.Instructions instr = new UserInterface.Instructions();

                    instr.ShowDialog();
                }
            }
            catch (Exception)
            {
                // An exception from any command ends up as this one generic message, so its cause
                // is not shown, and the method returns 0 either way.
                MessageBox.Show("Something went wrong.");
            }
            return 0;
        }

        public override CommandState CanExecuteCommand(string commandId)
        {
            // The same state is returned for every command id, so no button is ever disabled or
            // shown as checked.
            CommandState state = new CommandState();
            state.IsVisible = true;
            state.IsEnabled = true;
            state.IsChecked = false;

            return state;
        }

        public override bool TryShowCommandHelp(string commandId)
        {
            try
            {
                // For an assembly in C:\A\B, the manual is looked for at C:\A\Users_Manual_v1.pdf.
                string parentFolder = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString();
                string helpPath = parentFolder + @"\Users_Manual_v1.pdf";

                if (!string.IsNullOrEmpty(helpPath))
                {
                    // Process.Start opens the PDF with the shell's default handler; a missing file
                    // throws into the empty catch, and true is still returned.
                    Process.Start(helpPath);
                }
            }
            catch
            { }

            return true;
        }

        #endregion

        public override bool CanExecuteRibbonTab(string tabId)
        {
            return true;
        }

    }
}
