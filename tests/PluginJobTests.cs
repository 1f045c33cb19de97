/*
 * Drives each plug-in edition as the host would, by building a part's command class and calling
 * its command handlers with button ids. The inherited helpers open a model, capture the dialog
 * texts and run exports. Editions 001, 003, 004 and 005 share one button layout, so most tests are
 * theories over those numbers. Edition 002 is tested on its own because its command ids match no
 * button and its export is reached through its exporter class. After each export the tests inspect
 * the scene folder and the package file to see what was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api.Plugins;
using Xunit;

namespace Tests
{
    /// <summary>The jobs of each plug-in part, through its command class as the host creates it.</summary>
    public class PluginJobTests : PartTests
    {
        /// <summary>
        /// The cast lets tests call ExecuteCommand, CanExecuteCommand and TryShowCommandHelp; a
        /// command class of another type would throw here.
        /// </summary>
        private static CommandHandlerPlugin Plugin(Part part)
        {
            return (CommandHandlerPlugin)part.Create(part.Command);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("003")]
        [InlineData("004")]
        [InlineData("005")]
        public void ExportButtonWithoutLicenceStopsAtTheLicenceMessage(string number)
        {
            Open(Square("Wall", 0, 0, 0));
            // Starting at 1 proves that ExecuteCommand really ran and returned 0.
            int returned = 1;
            var shown = Dialogs(() => returned = Plugin(Part.All[number]).ExecuteCommand("ID_Button_Mobile"));
            Assert.Equal(0, returned);
            // Only the licence message may appear and no scene folder may exist, so the export
            // must stop before it writes anything.
            Assert.Equal(new[] { "#384: #268" }, shown);
            Assert.False(Directory.Exists(SceneFolder));
        }

        [Fact]
        public void Edition002MatchesNoButtonSinceItsCommandIdsAreHidden()
        {
            Open(Square("Wall", 0, 0, 0));
            CommandHandlerPlugin plugin = Plugin(Part.All["002"]);
            var shown = Dialogs(() =>
            {
                // Each of the three ids returns 0 without showing a dialog, so none of them
                // reaches a handler.
                foreach (string id in new[] { "ID_Button_Mobile", "ID_Button_Help", "ID_Button_Instructions" })
                {
                    Assert.Equal(0, plugin.ExecuteCommand(id));
                }
            });
            Assert.Empty(shown);
        }

        [Fact]
        public void Edition002ExportWithoutLicenceStopsAtTheLicenceMessage()
        {
            Open(Square("Wall", 0, 0, 0));
            Part part = Part.All["002"];
            object result = null;
            // The exporter's export method is invoked and its boxed result is kept; false means
            // the export was refused.
            var shown = Dialogs(() => result = Call(part.Create(part.Exporter), part.Export));
            Assert.Equal(false, result);
            Assert.Equal(new[] { "#384: #268" }, shown);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("003")]
        [InlineData("004")]
        [InlineData("005")]
        public void ExportBehindTheCheckWritesTheSceneInWorldCoordinates(string number)
        {
            // Column-major 4x4 matrix: entries 12 to 14 hold the translation, here 10 along x.
            double[] moveBy10InX = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 10, 0, 0, 1 };
            Open(Square("Wall", 0, 0, 0, 2, moveBy10InX));
            Export run = RunExport(Part.All[number]);
            // The package's name ends in a hidden suffix, so it is not found: the export says so
            // and fails.
            Assert.False(run.Result);
            Assert.Equal(new[] { "#1268: #1162" }, run.Dialogs);
            // The square with side 2 shifted by 10 in x: the corner x values 0 and 2 become 10 and
            // 12, which shows the transform was applied.
            Assert.Equal(new[] { "v 10 0 0", "v 12 0 0", "v 12 0 -2", "v 10 0 -2" }, run.Lines("v "));
            // Two triangles fan out from vertex 1, and the indices start at 1 as OBJ requires.
            Assert.Equal(new[] { "f 1 2 3", "f 1 3 4" }, run.Lines("f "));
            Assert.False(Directory.Exists(SceneFolder));
        }

        [Fact]
        public void Edition002PackagesTheSceneBehindA28CharacterHeader()
        {
            Open(Square("Wall", 0, 0, 0, 2));
            Export run = RunExport(Part.All["002"]);
            Assert.True(run.Result);
            Assert.Equal(new[] { "#944: #768", "#2144: #2078" }, run.Dialogs);
            byte[] package = File.ReadAllBytes(run.Target);
            // Every one of the first 28 bytes must be an upper-case hex digit, and the OBJ text
            // begins right after them.
            Assert.All(package.Take(28), b => Assert.Contains((char)b, "1234567890ABCDEF"));
            string obj = ReadObj(package.Skip(28).ToArray());
            // Without a transform the far corner keeps its local position of 2, 0, -2.
            Assert.Contains("v 2 0 -2\n", obj);
            Assert.Contains("f 1 3 4\n", obj);

            // A target inside a folder that does not exist makes the write fail, and the export
            // must report it.
            Export failed = RunExport(Part.All["002"], Path.Combine(Path.GetTempPath(), "no-such-folder", "export-002.epic"));
            Assert.False(failed.Result);
            Assert.Equal(new[] { ": #1056" }, failed.Dialogs);
        }

        [Theory]
        [InlineData("001", "ID_Button_Help", "Help: Convert for Mobile View")]
        [InlineData("001", "ID_Button_Instructions", "Instructions: 1. Open the model")]
        [InlineData("003", "ID_Button_Help", "Help: Convert for Mobile View")]
        [InlineData("003", "ID_Button_Instructions", "Instructions: 1. Open the model")]
        [InlineData("004", "ID_Button_Help", "Help: Convert for Mobile View")]
        [InlineData("004", "ID_Button_Instructions", "Instructions: 1. Open the model")]
        [InlineData("005", "ID_Button_Help", "Help: Convert for Mobile View")]
        [InlineData("005", "ID_Button_Instructions", "Instructions: 1. Open the model")]
        public void HelpAndInstructionsButtonsOpenTheirDialogs(string number, string button, string start)
        {
            var shown = Dialogs(() => Plugin(Part.All[number]).ExecuteCommand(button));
            // Each button opens exactly one dialog, whose text starts with its title and the first
            // words of its body.
            Assert.Single(shown);
            Assert.StartsWith(start, shown[0]);
        }

        [Theory]
        [InlineData("001")]
        [InlineData("003")]
        [InlineData("004")]
        [InlineData("005")]
        public void F1FindsTheHelpDocumentOneFolderAboveTheAssembly(string number)
        {
            Part part = Part.All[number];
            Assert.True(Plugin(part).TryShowCommandHelp("ID_Button_Mobile"));
            // The parent of the assembly's folder is one level up; HelpDocument is joined by plain
            // concatenation, so it has to carry its own leading separator.
            string above = Directory.GetParent(Path.GetDirectoryName(part.Assembly.Location)).ToString();
            Assert.True(File.Exists(above + part.HelpDocument), above + part.HelpDocument);
        }

        [Fact]
        public void Edition001TakesItsHelpPageNameFromApplicationDataStrings()
        {
            // The string table is looked up by name in edition 001's assembly, and its static
            // HTMLFILE field must equal the part's help document.
            Type strings = Part.All["001"].Assembly.GetType("MobileViewerPlugin.ApplicationDataStrings");
            Assert.Equal(Part.All["001"].HelpDocument, strings.GetField("HTMLFILE").GetValue(null));
        }

        [Theory]
        [InlineData("001")]
        [InlineData("002")]
        [InlineData("003")]
        [InlineData("004")]
        [InlineData("005")]
        public void ButtonsAndTabAreAlwaysAvailable(string number)
        {
            CommandHandlerPlugin plugin = Plugin(Part.All[number]);
            // Every declared command must be visible and enabled but not checked.
            foreach (CommandAttribute command in plugin.GetType().GetCustomAttributes<CommandAttribute>())
            {
                CommandState state = plugin.CanExecuteCommand(command.Id);
                Assert.True(state.IsVisible && state.IsEnabled && !state.IsChecked, command.Id);
            }
            // Exactly three commands are declared, so an added or dropped button fails the test.
            Assert.Equal(3, plugin.GetType().GetCustomAttributes<CommandAttribute>().Count());
            Assert.True(plugin.CanExecuteRibbonTab("ID_CustomTab_Mobile"));
        }
    }
}
