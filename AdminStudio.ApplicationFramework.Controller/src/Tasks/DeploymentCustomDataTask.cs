/*
 * Asks a plugin for deployment custom data, using credentials and custom data taken straight from
 * the receipt's deployment data. A non-empty result is sent back as a Data-typed message and marks
 * success, while null or empty marks failure. ReadyTask is overridden to return true. As a result,
 * the base class's stored-credential lookup, share connection and configuration check are all
 * skipped, even though connectShare is true.
 */
using System;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    class DeploymentCustomDataTask : DistributionBaseTask
    {
        public DeploymentCustomDataTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt, true)
        {
        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            Func<string, string> getConfigTask = x => ((ISupportDeploymentCustomData) pluginInstance).GetDeploymentCustomData(CreateCredentialsFromDeploymentData(Receipt.DeploymentData), new BaseActionData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress), Receipt.DeploymentData.CustomData);
            string customData = ExecuteSequence(getConfigTask);
            if (!string.IsNullOrEmpty(customData))
                ReportMessageWithType(customData, TransactionMessageType.Data);
            return (!string.IsNullOrEmpty(customData));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Deploy;
        }


        public override void RecordHistory(string message)
        {
            return;
        }

        public override bool IsPluginType()
        {
            return true;
        }

        public override bool ReadyTask()
        {
            return true; // No pluginScan result for this type
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportDeploymentCustomData);
        }

        protected override string GetTaskSucceededMessage()
        {
            return String.Format("DeepLinkAppInformation: {0} Complete", this.TaskName);
        }
    }
}
