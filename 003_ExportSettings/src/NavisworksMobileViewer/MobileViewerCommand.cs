/*
 * Adds a Navisworks ribbon tab with three buttons: one runs the mobile-view export, one shows an
 * instructions dialog and one shows a help form. Creating the plugin runs a licence check, and the
 * export button runs that check again before each export. The plugin reports every command and the
 * tab as available, and sends tab help to a PDF beside the plugin folder.
 */
using System.Windows.Forms;
using Autodesk.Navisworks.Api.Plugins;
using CommonFiles;
using System.Diagnostics;
using System;
using VWChecker;

namespace NavisworksMobileViewer
{
    [Plugin("ADNRibbonMobile", "ADSK",
     DisplayName = "VisionWorkplace Mobile")]
    [Strings("Navisworks_Mobile_Viewer.name")]
    [RibbonLayout("Navisworks_Mobile_Viewer.xaml")]

    [Command("ID_Button_Mobile")]
    [Command("ID_Button_Instructions")]
    [Command("ID_Button_Help")]

    [RibbonTab("ID_CustomTab_Mobile",
     DisplayName = "Convert for Mobile View",
     LoadForCanExecute = true)]

    internal class MobileViewerCommand : CommandHandlerPlugin
    {
        private bool _ProcessAlreadyRunning = false, _HelperVisController = false;
        /// <summary>
        /// The licence call runs as soon as Navisworks creates the plugin, before any button is
        /// pressed.
        /// </summary>
        public MobileViewerCommand()
        {
            ProductInfocs.AppliactionName app ;
            app = ProductInfocs.AppliactionName.Viewer_Mobile_2017;

            VWLicense.License(app.ToString(), ProductInfocs.ProductName.Navisworks_Mobile_2017.ToString());
        }

        public override int ExecuteCommand(string name, params string[] parameters)
        {
            // Any exception from a command ends in one message, followed by the exception's own
            // text, and 0 is always returned.
            try
            {
                //Searching for the right command
                if (name == "ID_Button_Mobile")
                {
                    // Because the check is repeated on each export click, an exception from it
                    // stops that export and ends in the error message below.
                    ProductInfocs.AppliactionName app = ProductInfocs.AppliactionName.Viewer_Mobile_2017;
                    VWLicense.License(app.ToString(), ProductInfocs.ProductName.Navisworks_Mobile_2017.ToString());

                    // A new exporter is made for each click, so no export state carries over
                    // between runs.
                    MobileViewExport.SceneExporter exporter = new MobileViewExport.SceneExporter();
                    exporter.ExportScene();
                }
                else if(name == "ID_Button_Instructions")
                {
                    UserInterface.Instructions instructions = new UserInterface.Instructions();
                    instructions.ShowDialog();
                }
                else if(name == "ID_Button_Help")
                {
                    
                    UserInterface.Help help = new UserInterface.Help(false);
                    help.ShowDialog(); //form with button help
                }
            }

            catch (Exception ex)
            {
                // Command names other than the three listed do nothing and still return 0.
                MessageBox.Show("Error Initializing \r\n" + ex.Message);
            }
            return 0;
        }



        /// <summary>
        /// The name is not checked: every command is visible, enabled and unchecked.
        /// </summary>
        public override CommandState CanExecuteCommand(string name)
        {
            CommandState state = new CommandState();

            state.IsVisible = true;
            state.IsEnabled = true;
            state.IsChecked = false;
            return state;
        }

        public override bool TryShowCommandHelp(string TabId)
        {
            try
            {
                // For an assembly at A\B\plugin.dll, the parent of A\B is A, giving A followed by
                // "//Help_EN.pdf".
                string path = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)) + "//Help_EN.pdf";
                if (!string.IsNullOrEmpty(path))
                {
                    // The file is opened by Process.Start with the shell's default handler; any
                    // error here is swallowed and true is still returned.
                    Process.Start(path);
                }
            }
            catch
            {
                // Any Error
            }
            return true;
        }



        public override bool CanExecuteRibbonTab(string TabId)
        {
            // The tab is always allowed to load.
            return true;
        }
    }

}
