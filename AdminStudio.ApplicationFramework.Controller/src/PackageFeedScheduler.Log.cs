using System;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;

namespace AdminStudio.ApplicationFramework.Controller
{
    internal partial class PackageFeedScheduler
    {
        /// <summary>Records in the log when, and how, the scheduled sync that was running ended.</summary>
        private void LogSyncDetails(TransactionState state)
        {
            Logging.logger.Info($"Package Feed Sync {_activeReceipt.ReceiptID} for {Connection.Database} ended at {DateTime.Now} as {state}");
        }
    }
}
