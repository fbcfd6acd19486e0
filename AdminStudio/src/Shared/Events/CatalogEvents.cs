using System;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Events
{
	/// <summary>
	/// A connection to a catalog was made; the host starts that catalog's background work.
	/// </summary>
	public class ConnectionEvent : BaseEventArgs
	{
		public ConnectionEvent(IFNConnectionInfo connectionInfo) : base(connectionInfo)
		{
		}

		public IFNConnectionInfo Connection
		{
			get { return ConnectionInfo; }
		}
	}

	/// <summary>
	/// A catalog was created or upgraded; plug-ins bring their own tables up to date.
	/// </summary>
	public class CatalogChangedEvent : BaseEventArgs
	{
		public CatalogChangedEvent(IFNConnectionInfo connectionInfo) : base(connectionInfo)
		{
		}

		public bool isUpgrade { get; set; }
	}

	/// <summary>
	/// A catalog upgrade ran; OriginalUniqueID is the catalog's build before it.
	/// </summary>
	public class CatalogUpgradeComplete : BaseEventArgs
	{
		public CatalogUpgradeComplete(IFNConnectionInfo connectionInfo, int originalUniqueID) : base(connectionInfo)
		{
			OriginalUniqueID = originalUniqueID;
		}

		public int OriginalUniqueID { get; private set; }
	}

	/// <summary>
	/// Start, stop or query the watching of the catalog's auto-import folders.
	/// </summary>
	public class AutoImportEvent : BaseEventArgs
	{
		public AutoImportEvent(IFNConnectionInfo connectionInfo, AutoImportActions action) : base(connectionInfo)
		{
			Action = action;
		}

		public AutoImportActions Action { get; private set; }

		public IFNConnectionInfo Connection
		{
			get { return ConnectionInfo; }
		}

		/// <summary>
		/// Set by the handler of a state query.
		/// </summary>
		public AutoImportState State { get; set; }
	}

	/// <summary>
	/// Record history. Action is the history action code; the enumerations of history actions
	/// share one set of codes.
	/// </summary>
	public abstract class BaseHistoryEventArgs : BaseEventArgs
	{
		protected BaseHistoryEventArgs(IFNConnectionInfo connectionInfo, int action, string message) : base(connectionInfo)
		{
			Action = action;
			Message = message;
		}

		public int Action { get; private set; }

		public string Message { get; private set; }
	}

	public class PackageHistoryEventArgs : BaseHistoryEventArgs
	{
		public PackageHistoryEventArgs(IFNConnectionInfo connectionInfo, int action, string message, int id) : base(connectionInfo, action, message)
		{
			ID = id;
		}

		public PackageHistoryEventArgs(IFNConnectionInfo connectionInfo, Enum action, string message, int id) : this(connectionInfo, Convert.ToInt32(action), message, id)
		{
		}

		/// <summary>
		/// Catalog id of the package.
		/// </summary>
		public int ID { get; private set; }
	}

	public class GroupHistoryEventArgs : BaseHistoryEventArgs
	{
		public GroupHistoryEventArgs(IFNConnectionInfo connectionInfo, int action, string message, int id, string applicationID) : base(connectionInfo, action, message)
		{
			ID = id;
			ApplicationID = applicationID;
		}

		public GroupHistoryEventArgs(IFNConnectionInfo connectionInfo, Enum action, string message, int id, string applicationID) : this(connectionInfo, Convert.ToInt32(action), message, id, applicationID)
		{
		}

		/// <summary>
		/// Catalog id of the group.
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// The application's id in the distribution system.
		/// </summary>
		public string ApplicationID { get; private set; }
	}

	public class CatalogHistoryEventArgs : BaseHistoryEventArgs
	{
		public CatalogHistoryEventArgs(IFNConnectionInfo connectionInfo, int action, string message) : base(connectionInfo, action, message)
		{
		}

		public CatalogHistoryEventArgs(IFNConnectionInfo connectionInfo, Enum action, string message) : this(connectionInfo, Convert.ToInt32(action), message)
		{
		}
	}

	/// <summary>
	/// Ask which plug-ins can import, deploy or convert; Query names which.
	/// </summary>
	public class QueryEventArgs : BaseEventArgs
	{
		public QueryEventArgs(RequestType query) : base(null)
		{
			Query = query;
		}

		public RequestType Query { get; private set; }

		public List<SupportedPlugin> TypesSupported { get; set; }
	}

	/// <summary>
	/// Ask which plug-ins handle the given package types.
	/// </summary>
	public class SupportedPluginsEventArgs : BaseEventArgs
	{
		public SupportedPluginsEventArgs(IEnumerable<string> supportedTypes) : base(null)
		{
			SupportedTypes = supportedTypes;
		}

		public IEnumerable<string> SupportedTypes { get; private set; }

		public List<SupportedPlugin> SupportedPlugins { get; set; }
	}

	/// <summary>
	/// Ask for every plug-in the controller loaded.
	/// </summary>
	public class RegisteredPluginDetailsRequestEvent : BaseEventArgs
	{
		public RegisteredPluginDetailsRequestEvent() : base(null)
		{
		}

		public List<SupportedPlugin> SupportedPlugins { get; set; }
	}

	/// <summary>
	/// Ask for a plug-in's custom view; the handler sets Viewer.
	/// </summary>
	public class CustomViewerEventArgs : BaseEventArgs
	{
		public CustomViewerEventArgs(IFNConnectionInfo connectionInfo, string id) : base(connectionInfo)
		{
			ID = id;
		}

		public string ID { get; private set; }

		public string Viewer { get; set; }
	}
}
