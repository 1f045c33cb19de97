/*
 * Adds a Navisworks ribbon tab with three buttons: export the scene for mobile viewing, show a
 * help form, or show an instructions form. The host sends each button press to ExecuteCommand by
 * command ID and asks CanExecuteCommand for each button's state. It calls TryShowCommandHelp when
 * command help is requested. A license check runs when the plugin is created and again before each
 * export.
 */
namespace MobileViewerPlugin
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    using Autodesk.Navisworks.Api.Plugins;

    using CommonFiles.ProductInfocs;

    using NavisworksExport;
    using UserInterface;
    using VWChecker;

    /// <summary>
    /// Creates the Ribbon Tab and its commands
    /// </summary>

    [Plugin("ADNRibbonMobile", "ADSK",
     DisplayName = "VisionWorkplace Mobile")]
    [RibbonLayout("Navisworks_Mobile_Viewer.xaml")]

    [RibbonTab("ID_CustomTab_Mobile", DisplayName = "Convert for Mobile View"
                 , LoadForCanExecute = true)]

    [Command("ID_Button_Mobile")]
    [Command("ID_Button_Help")]
    [Command("ID_Button_Instructions")]

    [Strings("Navisworks_Mobile_Viewer.name")]
    internal class MobileViewerCommand : CommandHandlerPlugin
    {
        #region Member Variables
        private bool bIsDocked;
        private bool bIsVisible;
        #endregion


        #region Constructor

        /// <summary>
        /// Runs the license check when the host creates the plugin, passing the Navisworks
        /// application name and the Mobile product name as strings.
        /// </summary>
        public MobileViewerCommand()
        {
            AppliactionName appType = AppliactionName.Navisworks;
            VWLicense.License(appType.ToString(), ProductName.Mobile.ToString());

        }
        #endregion

        #region Overrides of CommandHandlerPlugin

        /// <summary>
        /// On button click
        /// </summary>
        /// <param name="commandId">Command ID</param>
        /// <param name="parameters">Command Parameters</param>

        public override int ExecuteCommand(string commandId, params string[] parameters)
        {
            try
            {
                // These IDs match the Command attributes on the class; an unknown ID matches no
                // branch and still returns 0.
                if (commandId == "ID_Button_Mobile")
                {
                    AppliactionName appType = AppliactionName.Navisworks;
                    // The license is checked again on every export click, before the exporter
                    // dialog opens.
                    VWLicense.License(appType.ToString(), ProductName.Mobile.ToString());
                    SceneExporter exporter = new SceneExporter();
                    exporter.ShowExportDialog();
                }

                else if (commandId == "ID_Button_Help")
                {
                    UserInterface.Help helpform = new UserInterface.Help(false);
                    helpform.ShowDialog();
                }

                else if (commandId == "ID_Button_Instructions")
                {
                    Instructions Instructionsform = new Instructions();
                    Instructionsform.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                // Any exception from licensing, export or either form lands here, and the user
                // sees only a generic message, not the exception details.
                MessageBox.Show(ApplicationDataStrings.SERVICECATCHMESSAGE);
            }

            return 0;
        }

        /// <summary>
        /// Control Button State
        /// </summary>

        /// <param name="commandId">Command ID</param>
        public override CommandState CanExecuteCommand(string commandId)
        {

            // Every command ID gets the same state, so all three buttons are always visible,
            // enabled and unchecked.
            CommandState canExecute = new CommandState();
            canExecute.IsVisible = true;
            canExecute.IsEnabled = true;

            canExecute.IsChecked = false;
            return canExecute;
        }

        public override bool TryShowCommandHelp(string commandId)
        {
            try
            {
                string pluginInstallFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The help file path is the parent of the folder holding this assembly, with the
                // HTMLFILE string appended.
                string filePath = System.IO.Directory.GetParent(pluginInstallFolder).ToString() + ApplicationDataStrings.HTMLFILE;
                if (!string.IsNullOrEmpty(filePath))
                    System.Diagnostics.Process.Start(filePath);
            }
            catch { }
            // Returns true even when opening the file failed, because the empty catch swallows
            // every error.
            return true;
        }

        public override bool CanExecuteRibbonTab(string tabId)
        {

            // Always true, so the tab is loaded whatever the document state.
            return true;
        }
        #endregion

    }
}
