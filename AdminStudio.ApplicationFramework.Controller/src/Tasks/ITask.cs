using System;

using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using log4net;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Public Interface for an ActionController Task object, which are used to do the work performed by ActionController.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Tells the queue whether this task runs through a plugin or as a plain framework task.
        /// </summary>
        bool IsPluginType();

        /// <summary>
        ///  ReadyTask is prepares and initializes the task.
        /// </summary>
        /// <returns>true if task is ready to be queued up</returns>
        bool ReadyTask();
        /// <summary>
        /// RunTask is performed in a background thread of ActionController, it is the method ActionController
        /// calls to execute the task.
        /// </summary>
        /// <param name="pluginInstance"></param>
        void RunTask(BasePlugin pluginInstance = null, AvailablePlugins ap = null);

        /// <summary>
        /// Indicate if this task will attempt to call ProcessPackage
        /// </summary>
        /// <returns></returns>
        bool SupportedPlugin(AvailablePlugins plugin);

        /// <summary>
        /// Record in the Action History the result of a plugin task
        /// </summary>
        /// <returns></returns>
        void RecordHistory(string message);

        /// <summary>
        /// Return the Type object of the ISupport interface that defines the task
        /// </summary>
        /// <returns></returns>
        Type GetActionSupportedInterface();

        // Get the a name identifying the AF Action type
        string TaskName { get; }
    }
}
