using System.Collections.Generic;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller
{
    /// <summary>
    /// Entry point for queuing client requests to the ActionController.
    /// </summary>
    public interface ITransactionManager
    {
        /// <summary>
        /// Queues up the request to import package(s) to this AS connection
        /// for processing by the ActionController
        /// </summary>
        /// <param name="importEvent"></param>
        void DoImport(ImportEventArgs importEvent);

        /// <summary>
        /// Returns the list of pending requests to ActionController
        /// </summary>
        /// <returns></returns>
        List<IClientRequest> GetRequest(IFNConnectionInfo connection);
    }
}
