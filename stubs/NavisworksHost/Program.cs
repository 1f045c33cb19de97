// The host example (stand-in for the host program): does the host's part for one plug-in part and no
// more. It opens a model, makes it the active document, creates the assembly's plug-in, prints its
// button and tab state, runs one command and prints what the plug-in returns.
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using Application = Autodesk.Navisworks.Api.Application;

namespace NavisworksHost
{
    internal static class Program
    {
        private const string Usage = "usage: NavisworksHost PLUGIN.dll MODEL.obj COMMAND [--units UNITS] [--close-dialogs SECONDS]\n"
            + "  COMMAND is a ribbon command id (ID_Button_Mobile, ID_Button_Help, ID_Button_Instructions),\n"
            + "  or F1:ID to ask for that command's help. Dialogs stay open until closed, or for SECONDS.";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Units units = (Units)Enum.Parse(typeof(Units), Option(args, "--units") ?? "Meters");
            string closeAfter = Option(args, "--close-dialogs");
            Application.ActiveDocument = ObjModel.Open(args[1], units);
            Console.WriteLine("model: " + Application.ActiveDocument.FileName + ", " + Application.ActiveDocument.Models.RootItemDescendantsAndSelf.Count() + " items");

            // Only the first command-handler type with a Plugin attribute is created. The real
            // host loads every plug-in it finds and builds its ribbon from the layout and strings
            // resources, which this example never reads.
            Type type = Assembly.LoadFrom(args[0]).GetTypes()
                .First(t => typeof(CommandHandlerPlugin).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(PluginAttribute), false).Length > 0);
            PluginAttribute plugin = (PluginAttribute)type.GetCustomAttributes(typeof(PluginAttribute), false)[0];
            CommandHandlerPlugin handler = (CommandHandlerPlugin)Activator.CreateInstance(type, true);
            Application.Plugins.Add(handler);
            Console.WriteLine("plug-in: " + plugin.Name + "." + plugin.DeveloperId + " (" + plugin.DisplayName + "), " + type.FullName);
            foreach (RibbonTabAttribute tab in type.GetCustomAttributes(typeof(RibbonTabAttribute), false))
            {
                // Each tab and button state is asked for once, before the command runs. The real
                // host asks again as its ribbon updates.
                Console.WriteLine("tab " + tab.Id + " (" + tab.DisplayName + "): " + (handler.CanExecuteRibbonTab(tab.Id) ? "available" : "unavailable"));
            }
            foreach (CommandAttribute command in type.GetCustomAttributes(typeof(CommandAttribute), false))
            {
                CommandState state = handler.CanExecuteCommand(command.Id);
                Console.WriteLine("button " + command.Id + ": " + (state.IsVisible ? "visible" : "hidden") + ", "
                    + (state.IsEnabled ? "enabled" : "disabled") + ", " + (state.IsChecked ? "checked" : "unchecked"));
            }

            DialogWatcher watcher = closeAfter == null ? null
                : new DialogWatcher(TimeSpan.FromSeconds(double.Parse(closeAfter, System.Globalization.CultureInfo.InvariantCulture)),
                    shown => Console.WriteLine("dialog: " + shown));
            string commandId = args[2];
            if (commandId.StartsWith("F1:"))
            {
                Console.WriteLine("TryShowCommandHelp(" + commandId.Substring(3) + ") returned " + handler.TryShowCommandHelp(commandId.Substring(3)));
            }
            else
            {
                Console.WriteLine("ExecuteCommand(" + commandId + ") returned " + handler.ExecuteCommand(commandId));
            }
            watcher?.Dispose();
            return 0;
        }

        private static string Option(string[] args, string name)
        {
            int at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        }
    }
}
