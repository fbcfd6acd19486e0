using System.Collections.Generic;
using System.Threading;

using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.ApplicationFramework.MessageManager
{
    /// <summary>
    /// Puts the messages tasks post (ProviderMessageEventArgs, ProviderMessageListEventArgs) on the
    /// receipt the transaction manager tracks for them, so every way of reading a receipt carries
    /// them, and answers consumers (ConsumerMessageEventArgs): RequestReceipt hands back copies of the
    /// tracked receipts, GetReceiptsByID the tracked receipts themselves, and CloseMessage drops the
    /// messages of released receipts.
    /// </summary>
    public static class MessageHandler
    {
        private static int _created;

        /// <summary>
        /// Subscribes the handler to EventNexus; later calls do nothing, so a second controller does
        /// not attach every message twice.
        /// </summary>
        public static void Create()
        {
            if (Interlocked.Exchange(ref _created, 1) == 1)
                return;

            EventNexus.Subscribe<ProviderMessageEventArgs>((sender, e) => Post(e.Message));
            EventNexus.Subscribe<ProviderMessageListEventArgs>((sender, e) => e.Messages.ForEach(Post));
            EventNexus.Subscribe<ConsumerMessageEventArgs>((sender, e) => Consume(e));
        }

        private static void Post(ITransactionMessage message)
        {
            if (message == null)
                return;
            // An unknown id gives a fresh receipt that nothing keeps, so its message goes nowhere.
            List<TransactionMessage> messages = AFController.Manager.FindReceipt(message.TransactionID).Messages;
            lock (messages)
                messages.Add((TransactionMessage)message);
        }

        private static void Consume(ConsumerMessageEventArgs e)
        {
            List<Receipt> receipts = e.Receipts;
            for (int i = 0; i < receipts.Count; i++)
            {
                if (receipts[i] == null)
                    continue;
                Receipt tracked = AFController.Manager.FindReceipt(receipts[i].ReceiptID);
                switch (e.Action)
                {
                    case MessageAction.RequestReceipt:
                        lock (tracked.Messages)
                            receipts[i] = new Receipt(tracked);
                        break;
                    case MessageAction.GetReceiptsByID:
                        receipts[i] = tracked;
                        break;
                    case MessageAction.CloseMessage:
                        lock (tracked.Messages)
                            tracked.Messages.Clear();
                        break;
                }
            }
            e.Handled = true;
        }
    }
}
