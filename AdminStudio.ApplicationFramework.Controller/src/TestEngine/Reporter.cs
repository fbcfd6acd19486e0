using System;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.TestEngine.Interfaces;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.TestEngine.Interfaces
{
    /// <summary>Where the test engine reports its messages for one transaction.</summary>
    public interface IReporter
    {
        void ReportMessage(string message, TransactionMessageType messageType);
    }
}

namespace AdminStudio.ApplicationFramework.TestEngine
{
    /// <summary>Posts the test engine's messages to the receipt of one transaction.</summary>
    public class Reporter : IReporter
    {
        private readonly Guid _transactionId;

        public Reporter(Guid transactionId)
        {
            _transactionId = transactionId;
        }

        public void ReportMessage(string message, TransactionMessageType messageType)
        {
            EventNexus.Raise(this, new ProviderMessageEventArgs(new TransactionMessage(message, _transactionId, messageType)));
        }
    }
}
