using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Events
{
	/// <summary>
	/// Base for every event passed through EventNexus. Handlers report back by setting Handled and
	/// by adding to ClientRequest.
	/// </summary>
	public abstract class BaseEventArgs
    {
        /// <summary>
        /// null if this is the parent event, ID if this is the result of an event raised outside the event
        /// </summary>
        public Receipt ParentReceipt { get; private set; }

        #region Constructors

        public BaseEventArgs(IFNConnectionInfo connectionInfo, Receipt parentReceipt = null) : this(connectionInfo)
        {
            // Runs after the one-argument constructor, so ConnectionInfo and ClientRequest are
            // already set.
            this.ParentReceipt = parentReceipt;
        }

        public BaseEventArgs(IFNConnectionInfo connectionInfo)
        {
            this.ConnectionInfo = connectionInfo;
            // Starts empty rather than null, so handlers can add requests without checking first.
            this.ClientRequest = new System.Collections.Generic.List<IClientRequest>();
        }

        /// <summary>
        /// Leaves ConnectionInfo null and ClientRequest null; derived types using this constructor
        /// must set them themselves.
        /// </summary>
        protected BaseEventArgs()
        { /* do nothing*/ }

        #endregion

        #region Properties

        public IFNConnectionInfo ConnectionInfo { get; protected set; }

        public bool Handled { get; set; }

        public System.Collections.Generic.List<IClientRequest> ClientRequest { get; set; }

        #endregion
    }
}
