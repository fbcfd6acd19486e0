using System;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Events
{
	// Events that ask for work. The transaction manager handles each by queueing a request for
	// the controller and adding the request, with its receipt, to ClientRequest. Each has a
	// constructor taking the connection and the data, so EventNexus.UniversalEventNotification
	// can make it.

	/// <summary>
	/// An event that carries one piece of typed data.
	/// </summary>
	public abstract class BaseDataEventArgs<T> : BaseEventArgs
	{
		protected BaseDataEventArgs(IFNConnectionInfo connectionInfo, T data) : base(connectionInfo)
		{
			Data = data;
		}

		protected BaseDataEventArgs(IFNConnectionInfo connectionInfo, T data, Receipt parentReceipt) : base(connectionInfo, parentReceipt)
		{
			Data = data;
		}

		public T Data { get; protected set; }
	}

	/// <summary>
	/// Import files or URLs.
	/// </summary>
	public class ImportEventArgs : BaseEventArgs
	{
		public ImportEventArgs(IFNConnectionInfo connectionInfo, List<IImportItem> items) : base(connectionInfo)
		{
			Items = items ?? new List<IImportItem>();
		}

		public List<IImportItem> Items { get; private set; }
	}

	/// <summary>
	/// Check the support files of a package before it is imported.
	/// </summary>
	public class ValidateSupportFilesEventArgs : BaseEventArgs
	{
		public ValidateSupportFilesEventArgs(IFNConnectionInfo connectionInfo, List<IImportItem> items) : base(connectionInfo)
		{
			Items = items ?? new List<IImportItem>();
		}

		public List<IImportItem> Items { get; private set; }
	}

	/// <summary>
	/// Import applications from a distribution system.
	/// </summary>
	public class ImportFromDistributionEventArgs : BaseEventArgs
	{
		public ImportFromDistributionEventArgs(IFNConnectionInfo connectionInfo, List<IDeploymentImport> items) : base(connectionInfo)
		{
			Items = items ?? new List<IDeploymentImport>();
		}

		public List<IDeploymentImport> Items { get; private set; }
	}

	/// <summary>
	/// Import the packages a distribution import fetched, one request each, under the parent's
	/// receipt.
	/// </summary>
	public class DistributionDoPluginImportEventArgs : BaseEventArgs
	{
		public DistributionDoPluginImportEventArgs(List<IImportData> items, Receipt parentReceipt)
			: base(parentReceipt == null ? null : parentReceipt.Connection, parentReceipt)
		{
			Items = items ?? new List<IImportData>();
		}

		public List<IImportData> Items { get; private set; }
	}

	/// <summary>
	/// Match an app store application to package files and read its features, under the
	/// parent's receipt.
	/// </summary>
	public class ExtractInfoEventArgs : BaseEventArgs
	{
		public ExtractInfoEventArgs(IEnumerable<KeyValuePair<string, bool>> fileItems, IImportData data, Receipt parentReceipt)
			: base(parentReceipt == null ? null : parentReceipt.Connection, parentReceipt)
		{
			FileItems = fileItems;
			Data = data;
		}

		public IEnumerable<KeyValuePair<string, bool>> FileItems { get; private set; }

		public IImportData Data { get; private set; }
	}

	/// <summary>
	/// Read the features of the given packages again, one request per package, under the
	/// parent's receipt.
	/// </summary>
	public class UpdatePackageFeaturesEventArgs : BaseEventArgs
	{
		public UpdatePackageFeaturesEventArgs(IFNConnectionInfo connectionInfo, List<Guid> items) : this(connectionInfo, items, null)
		{
		}

		public UpdatePackageFeaturesEventArgs(IFNConnectionInfo connectionInfo, List<Guid> items, Receipt parentReceipt) : base(connectionInfo, parentReceipt)
		{
			Items = items ?? new List<Guid>();
		}

		public List<Guid> Items { get; private set; }
	}

	/// <summary>
	/// Test a package or a group. PackageOrGroupId comes from the options.
	/// </summary>
	public class TestEventArgs : BaseEventArgs
	{
		public TestEventArgs(IFNConnectionInfo connectionInfo, UserOptions userOptions) : base(connectionInfo)
		{
			UserOptions = userOptions ?? new UserOptions();
		}

		public UserOptions UserOptions { get; private set; }

		public int PackageOrGroupId
		{
			get { return UserOptions.PackageID; }
		}
	}

	/// <summary>
	/// Apply all fixes to a package or group.
	/// </summary>
	public class FixEventArgs : TestEventArgs
	{
		public FixEventArgs(IFNConnectionInfo connectionInfo, UserOptions userOptions) : base(connectionInfo, userOptions)
		{
		}
	}

	/// <summary>
	/// Apply the fixes of the given tests only.
	/// </summary>
	public class SelectiveFixEventArgs : TestEventArgs
	{
		public SelectiveFixEventArgs(IFNConnectionInfo connectionInfo, UserOptions userOptions) : this(connectionInfo, userOptions, null)
		{
		}

		public SelectiveFixEventArgs(IFNConnectionInfo connectionInfo, UserOptions userOptions, string testIDs) : base(connectionInfo, userOptions)
		{
			TestIDs = testIDs;
		}

		public string TestIDs { get; set; }
	}

	/// <summary>
	/// Read the test information a plug-in has for a test.
	/// </summary>
	public class TestPluginInfoEventArgs : BaseEventArgs
	{
		public TestPluginInfoEventArgs(IFNConnectionInfo connectionInfo, string testID) : base(connectionInfo)
		{
			TestID = testID;
		}

		public string TestID { get; private set; }
	}

	/// <summary>
	/// Publish applications to a distribution system; a dependent publish names its parent's
	/// receipt.
	/// </summary>
	public class DistributeEventArgs : BaseEventArgs
	{
		public DistributeEventArgs(IFNConnectionInfo connectionInfo, List<IDeploymentData> items) : this(connectionInfo, items, null)
		{
		}

		public DistributeEventArgs(IFNConnectionInfo connectionInfo, List<IDeploymentData> items, Receipt parentReceipt) : base(connectionInfo, parentReceipt)
		{
			Items = items ?? new List<IDeploymentData>();
		}

		public List<IDeploymentData> Items { get; private set; }
	}

	/// <summary>
	/// Read the application tree of a distribution system.
	/// </summary>
	public class ApplicationTreeEventArgs : BaseDataEventArgs<IDeploymentData>
	{
		public ApplicationTreeEventArgs(IFNConnectionInfo connectionInfo, IDeploymentData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Test the connection to a distribution system.
	/// </summary>
	public class DeploymentTestConnectionArgs : BaseDataEventArgs<IDeploymentData>
	{
		public DeploymentTestConnectionArgs(IFNConnectionInfo connectionInfo, IDeploymentData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Push the applications deployed through a connection to the app portal.
	/// </summary>
	public class SyncToAppPortalArgs : BaseDataEventArgs<IDeploymentData>
	{
		public SyncToAppPortalArgs(IFNConnectionInfo connectionInfo, IDeploymentData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Read a deployment plug-in's own data for a connection.
	/// </summary>
	public class GetDeploymentCustomDataEventArgs : BaseDataEventArgs<IDeploymentData>
	{
		public GetDeploymentCustomDataEventArgs(IFNConnectionInfo connectionInfo, IDeploymentData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Read the details of an app store application; Data is its address.
	/// </summary>
	public class ApplicationInformationEventArgs : BaseDataEventArgs<string>
	{
		public ApplicationInformationEventArgs(IFNConnectionInfo connectionInfo, string url) : base(connectionInfo, url)
		{
		}
	}

	/// <summary>
	/// Read a plug-in's options page; Data is the plug-in id.
	/// </summary>
	public class PluginOptionsEventArgs : BaseDataEventArgs<string>
	{
		public PluginOptionsEventArgs(IFNConnectionInfo connectionInfo, string pluginID) : base(connectionInfo, pluginID)
		{
		}
	}

	/// <summary>
	/// Create a catalog or upgrade one.
	/// </summary>
	public class CatalogConstructionEventArgs : BaseDataEventArgs<ICatalogBuilderData>
	{
		public CatalogConstructionEventArgs(IFNConnectionInfo connectionInfo, ICatalogBuilderData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Bring a package up to date with a newer plug-in.
	/// </summary>
	public class PluginUpgradeEventArgs : BaseDataEventArgs<UpgradeData>
	{
		public PluginUpgradeEventArgs(IFNConnectionInfo connectionInfo, UpgradeData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Wrap a package into another package type.
	/// </summary>
	public class PackageWrapEventArgs : BaseDataEventArgs<WrapData>
	{
		public PackageWrapEventArgs(IFNConnectionInfo connectionInfo, WrapData data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// Convert a package into another deployment type.
	/// </summary>
	public class DeploymentTypeConversionEvent : BaseDataEventArgs<Shared.Classes.DeploymentTypeConversionRequest>
	{
		public DeploymentTypeConversionEvent(IFNConnectionInfo connectionInfo, Shared.Classes.DeploymentTypeConversionRequest data) : base(connectionInfo, data)
		{
		}
	}

	/// <summary>
	/// List, preview, download or sync package feed entries.
	/// </summary>
	public class PackageFeedArgs : BaseEventArgs
	{
		public PackageFeedArgs(IFNConnectionInfo connectionInfo, PackageFeedRequestData packageFeedRequestData) : base(connectionInfo)
		{
			PackageFeedRequestData = packageFeedRequestData;
		}

		public PackageFeedRequestData PackageFeedRequestData { get; private set; }
	}

	/// <summary>
	/// Read the vendor application ids of the catalog's applications.
	/// </summary>
	public class FNMPSyncEventArgs : BaseEventArgs
	{
		public FNMPSyncEventArgs(IFNConnectionInfo connectionInfo) : base(connectionInfo)
		{
		}
	}
}
