/*
 * Bundles a task, its plugin instance, the plugin description and the request's receipt into one
 * unit.
 */
using System.Collections.Concurrent;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using PluginInfo;
using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.ApplicationFramework.Controller
{
    public class QueuedImport
    {
        public ITask Task;
        public BasePlugin Instance;
        public AvailablePlugins Plugin;
        public Receipt Receipt;

        /// <summary>
        /// References are stored as given, with no null checks.
        /// </summary>
        public QueuedImport(ITask task, BasePlugin instance, AvailablePlugins plugin, Receipt receipt)
        {
            Task = task;
            Instance = instance;
            Plugin = plugin;
            Receipt = receipt;
        }
    }
}
