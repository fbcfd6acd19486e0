/*
 * Asks a deep-link import plugin for details about the receipt's file, passing an ImportActionData
 * built from the receipt's file name, id, cancellation token, progress and custom data. The task
 * succeeds whenever the plugin returns any non-null string. ReadyTask always returns true, because
 * this task has no plugin scan result to check.
 */
using System;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using AdminStudio.ApplicationFramework.Shared.Classes;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    class ApplicationInformationTask : BaseTask
    {
        public ApplicationInformationTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt)
        {

        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            Func<string, string> getDetailsTask = x => ((ISupportDeepLinkImport)pluginInstance).GetApplicationDetails(new ImportActionData(Receipt.FileName, Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress, Receipt.CustomData), Receipt.FileName);
            string data = ExecuteSequence<string>(getDetailsTask);
            // Only null counts as failure, so an empty string from the plugin still succeeds.
            return data != null;
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.ApplicationUtility;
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
            return typeof(ISupportDeepLinkImport);
        }

        protected override string GetTaskSucceededMessage()
        {
            return String.Format("DeepLinkAppInformation: {0} Complete", this.TaskName);
        }
    }
}
