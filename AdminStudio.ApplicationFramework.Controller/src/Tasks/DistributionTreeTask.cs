/*
 * Fetches the distribution system's application tree from a plugin, using credentials from the
 * receipt's deployment data. A non-empty tree is returned to the client as a Data-typed message. A
 * status line is reported in every case. Passing false for connectShare means readiness fills in
 * credentials but never connects to a share.
 */
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using System;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class DistributionTreeTask : DistributionBaseTask
    {
        public DistributionTreeTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt, false)
        {

        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            Func<string, string> getTreeTask = x => ((ISupportApplicationTree) pluginInstance).ApplicationTree(CreateCredentialsFromDeploymentData(Receipt.DeploymentData), new BaseActionData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress));
            // A null or empty tree counts as failure; the tree goes back to the client as data.
            var tree = ExecuteSequence(getTreeTask);
            var success = !string.IsNullOrEmpty(tree);
            if (success)
                ReportMessageWithType(tree, TransactionMessageType.Data);
            // This status line is sent whether or not a tree was returned, after any tree data.
            ReportMessage(string.Format("Fetching Distribution System Application Tree {0}", success ? "Succeeded" : "Failed"));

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
            return typeof(ISupportApplicationTree);
        }

        public override string TaskName
        {
            get
            {
                return "Get Distribution Tree";
            }
        }
    }
}
