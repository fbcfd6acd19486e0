/*
 * Runs one catalog step that asks the catalog data layer for identifiers of applications.
 * ExecuteTasks puts that step into a one-element sequence and hands it to the base class's
 * ExecuteSequence. Messages sent back through the callback are raised as error-typed provider
 * messages tied to the receipt, printed to the console and written to the debug log.
 */
using System;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class FNMPSyncTask : NonPluginReadyTask
    {
        public FNMPSyncTask(IClientAFInterface client, Receipt receipt)
            : base(client, client.Request.Receipt)
        {

        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance = null)
        {
            Func<bool, bool>[] sequences = { SVM_GetLatestSPDInformation };

            return ExecuteSequence(sequences);
        }

        protected void ReportMessage(string message, Guid transactionId)
        {
            ProviderMessageEventArgs e = new ProviderMessageEventArgs(new TransactionMessage(message, Receipt.ReceiptID, TransactionMessageType.Error));
            EventNexus.Raise<ProviderMessageEventArgs>(this, e);
            Console.WriteLine(message);

            Logger.Logging.logger.Debug(message);
        }

        public override void RecordHistory(string Text)
        {
        }

        public override Type GetActionSupportedInterface()
        {
            return null;
        }

        public override string TaskName 
        { 
            get 
            {
                return "Sync Welrotec Identifier";
            }
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.SyncApplications;
        }

        private bool SVM_GetLatestSPDInformation(bool x)
        {
            {
                    CatalogDataLayer CatalogDL = new CatalogDataLayer(Client.Connection, new Guid(), true);
                    // ReportMessage is passed to the data layer as its message callback, and the
                    // data layer's boolean result becomes this step's result within the sequence.
                    return CatalogDL.GetFIDForApplications(ReportMessage);
            }
        }

    }
}
