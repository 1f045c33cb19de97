// Stand-in for the host's plug-in framework (Autodesk.Navisworks.Api.Plugins and ApplicationParts):
// the attributes a plug-in carries, its base classes, and the registry of loaded plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Navisworks.Api.Plugins;

namespace Autodesk.Navisworks.Api.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId)
        {
            Name = name;
            DeveloperId = developerId;
        }

        public string Name { get; }
        public string DeveloperId { get; }
        public string DisplayName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RibbonLayoutAttribute : Attribute
    {
        public RibbonLayoutAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RibbonTabAttribute : Attribute
    {
        public RibbonTabAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string DisplayName { get; set; }
        public bool LoadForCanExecute { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StringsAttribute : Attribute
    {
        public StringsAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }
    }

    public abstract class Plugin
    {
    }

    public class CommandState
    {
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
    }

    public abstract class CommandHandlerPlugin : Plugin
    {
        public abstract int ExecuteCommand(string commandId, params string[] parameters);

        public virtual CommandState CanExecuteCommand(string commandId)
        {
            return new CommandState { IsVisible = true, IsEnabled = true };
        }

        public virtual bool TryShowCommandHelp(string commandId)
        {
            return false;
        }

        public virtual bool CanExecuteRibbonTab(string ribbonTabId)
        {
            return true;
        }
    }

    public abstract class AddInPlugin : Plugin
    {
        public abstract int Execute(params string[] parameters);
    }

    public class PluginRecord
    {
        internal PluginRecord(Plugin plugin)
        {
            LoadedPlugin = plugin;
        }

        public Plugin LoadedPlugin { get; }
    }
}

namespace Autodesk.Navisworks.Api.ApplicationParts
{
    public class ApplicationPlugins
    {
        private readonly List<Plugin> loaded = new List<Plugin>();

        /// <summary>Registers a plug-in that the host has loaded.</summary>
        public void Add(Plugin plugin)
        {
            // Add exists only in this stub. The host example uses it to register its plug-in,
            // whereas the real host loads and records plug-ins itself.
            loaded.Add(plugin);
        }

        /// <summary>Finds a loaded plug-in by its id, "name.developer", as the Plugin attribute gives it.</summary>
        public PluginRecord FindPlugin(string pluginId)
        {
            Plugin found = loaded.FirstOrDefault(plugin => plugin.GetType().GetCustomAttributes(typeof(PluginAttribute), false)
                .Cast<PluginAttribute>().Any(a => a.Name + "." + a.DeveloperId == pluginId));
            // This stub only finds plug-ins registered through Add, so the record always carries a
            // loaded instance. The real host also keeps records of plug-ins that are not loaded
            // yet, and their LoadedPlugin is null.
            return found == null ? null : new PluginRecord(found);
        }
    }
}
