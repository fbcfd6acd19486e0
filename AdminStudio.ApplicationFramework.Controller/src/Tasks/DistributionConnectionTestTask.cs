/*
 * Tests a distribution connection through a plugin, using credentials from the receipt's
 * deployment data. It reports one line naming the server, the outcome and the plugin's message.
 * The base constructor keeps connectShare true. So ReadyTask first connects to any configured
 * share, and a share failure stops the task before the plugin test.
 */
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using System;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class DistributionConnectionTestTask : DistributionBaseTask
    {
        public DistributionConnectionTestTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt)
        {
           
        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            var message = string.Empty;
            // message is captured by the lambda, so text the plugin writes through ref is visible
            // to the report below.
            Func<bool, bool> distributeConnectionTestTask = x => ((ISupportTestConnection) pluginInstance).TestConnection(CreateCredentialsFromDeploymentData(Receipt.DeploymentData), new BaseActionData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress), ref message);
            bool success = ExecuteSequence(distributeConnectionTestTask);
            // Produces for example "Connection to srv1 Succeeded " or "Connection to srv1 Failed :
            // timeout".
            ReportMessage(string.Format("Connection to {0} {1} {2}", Receipt.DeploymentData.Server, success ? "Succeeded" : "Failed : ", message));

            return success;
        }

        public override void RecordHistory(string message)
        {
            return;
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Deploy;
        }
        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportTestConnection);
        }

        public override string TaskName
        {
            get
            {
                return "Distribution Connection Test";
            }
        }
    }
}
