/*
 * Base class for tasks that run without a plugin. It reports itself as a non-plugin type, and its
 * readiness check returns true. Execution, naming and history are left to subclasses.
 */
using PluginInfo;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public abstract class NonPluginReadyTask : BaseTask
    {
        public NonPluginReadyTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt)
        {
        }

        #region BASE OVERRIDES
        public override bool IsPluginType()
        {
            return false;
        }

        public override bool ReadyTask()
        {
            return true;
        }
        #endregion
    }
}
