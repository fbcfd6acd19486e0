/*
 * Keeps client requests in one process-wide FIFO queue; PutRequest appends, GetRequest takes the
 * oldest, and QueueCount is checked by the package feed sync before it starts.
 */
using AdminStudio.ApplicationFramework.SharedObjects;
using System.Collections.Concurrent;

namespace AdminStudio.ApplicationFramework.Controller
{
    public static class RequestQueue
    {
        public static int Throttle { get; set; }
        public static int QueueCount => ClientRequestQueue.Count;

        public static void PutRequest(IClientAFInterface clientRequest)
        {
            ClientRequestQueue.Enqueue(clientRequest);
        }

        public static IClientAFInterface GetRequest()
        {
            IClientAFInterface clientRequest = null;
            if (ClientRequestQueue.Count > 0)
            {
                // Throttle 0 means no limit; otherwise a request is handed out only while at most
                // Throttle are queued, so Throttle 3 with 5 queued returns null.
                if ((Throttle == 0) || (ClientRequestQueue.Count <= Throttle))
                {
                    // If another thread empties the queue first, TryDequeue fails and null is
                    // returned.
                    ClientRequestQueue.TryDequeue(out clientRequest);
                }
            }
            return clientRequest;
        }

        private static ConcurrentQueue<IClientAFInterface> ClientRequestQueue = new ConcurrentQueue<IClientAFInterface>();
    }
}
