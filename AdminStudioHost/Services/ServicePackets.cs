using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudioServices;
using AdminStudioServices.DataLayer;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// What the three services share: packets as the client reads them, faults, the requests a
    /// long job hands back, and the receipts the transaction manager tracks.
    /// </summary>
    internal static class ServicePackets
    {
        /// <summary>
        /// A packet holding the given items. The work runs inside the fault wrapper, so a failure
        /// comes back as a fault packet, never as an exception through the channel.
        /// </summary>
        public static ReturnPacket<T> Many<T>(Func<IEnumerable<T>> work, [CallerMemberName] string operation = "")
        {
            try
            {
                ReturnPacket<T> packet = ReturnPacket<T>.CreatePacket();
                IEnumerable<T> items = work();
                if (items != null)
                {
                    packet.response.data.AddRange(items);
                }
                return packet;
            }
            catch (Exception e)
            {
                return Fault<T>(operation, e);
            }
        }

        /// <summary>
        /// A packet holding the one result (null included), which the client reads with First().
        /// </summary>
        public static ReturnPacket<T> One<T>(Func<T> work, [CallerMemberName] string operation = "")
        {
            return Many<T>(() => new List<T> { work() }, operation);
        }

        /// <summary>
        /// The fault the client's own wrapper makes: HasFault set and the reason under the
        /// packet's fault key. The reason travels as text, which PollReceipt reads with
        /// Convert.ToString.
        /// </summary>
        public static ReturnPacket<T> Fault<T>(string operation, Exception e)
        {
            Logging.logger.Error(string.Format("{0} : {1}", operation, e));
            ReturnPacket<T> packet = ReturnPacket<T>.CreatePacket();
            packet.response.HasFault = true;
            packet.response.headers[packet.response.GetFaultKey()] = string.Format("{0} : {1}", operation, e.Message);
            return packet;
        }

        /// <summary>
        /// For the operations that answer a plain bool: a failure becomes the contract's fault,
        /// which the client's wrapper rethrows.
        /// </summary>
        public static bool Flag(Func<bool> work, [CallerMemberName] string operation = "")
        {
            try
            {
                return work();
            }
            catch (Exception e)
            {
                Logging.logger.Error(string.Format("{0} : {1}", operation, e));
                string message = string.Format("{0} : {1}", operation, e.Message);
                throw new FaultException<BaseAdminStudioFault>(new BaseAdminStudioFault(message) { ExceptionMessage = e.Message, ExceptionOrigin = operation }, new FaultReason(message));
            }
        }

        /// <summary>
        /// Raises an event whose constructor UniversalEventNotification cannot call, and fails as
        /// it does when no handler took the event.
        /// </summary>
        public static T Notify<T>(T eventArgs) where T : BaseEventArgs
        {
            EventNexus.Raise(null, eventArgs);
            if (!eventArgs.Handled)
            {
                throw new InvalidOperationException(string.Format("{0} was unhandled", typeof(T).Name));
            }
            return eventArgs;
        }

        /// <summary>
        /// The requests a handler put on the event, each with a copy of its receipt as it stands
        /// now, so a task changing the tracked receipt cannot change it while it is written out.
        /// </summary>
        public static List<ClientRequest> Requests(BaseEventArgs eventArgs)
        {
            if (eventArgs.ClientRequest == null)
            {
                return new List<ClientRequest>();
            }
            return eventArgs.ClientRequest.Where(request => request != null).Select(request => new ClientRequest(Snapshot(request.Receipt))).ToList();
        }

        /// <summary>
        /// A copy of a plain receipt; a typed receipt (a conversion request) goes as it is, since
        /// the copy constructor would drop its data.
        /// </summary>
        public static Receipt Snapshot(Receipt receipt)
        {
            if (receipt == null || receipt.GetType() != typeof(Receipt))
            {
                return receipt;
            }
            return new Receipt(receipt);
        }

        /// <summary>
        /// Whether the transaction manager tracks the receipt: FindReceipt hands back the tracked
        /// instance itself, and a new receipt on every call for an id it does not know.
        /// </summary>
        public static bool IsTracked(Guid receiptID)
        {
            TransactionManager manager = AFController.Manager;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // A task replacing the stored receipt between the two lookups can make them
                // differ once; a tracked receipt matches on a later try.
                if (ReferenceEquals(manager.FindReceipt(receiptID), manager.FindReceipt(receiptID)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
