using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Interfaces;

namespace PluginInfo
{
	/// <summary>
	/// Import one file: its path, and the receipt's custom data (support files, transforms, web
	/// credentials and the like).
	/// </summary>
	public class ImportActionData : BaseActionData
	{
		public ImportActionData(string fileName, Guid transactionID, CancellationToken cancelToken, IProgressReport progress, Dictionary<string, string> customData)
			: base(transactionID, cancelToken, progress)
		{
			FileName = fileName;
			CustomData = customData ?? new Dictionary<string, string>();
		}

		public string FileName { get; private set; }

		public Dictionary<string, string> CustomData { get; private set; }
	}

	/// <summary>
	/// Import one application from a distribution system: its id there and the share its content
	/// is on.
	/// </summary>
	public class DistributeImportActionData : BaseActionData
	{
		public DistributeImportActionData(Guid transactionID, CancellationToken cancelToken, string applicationID, string shareDirectory, IProgressReport progress)
			: base(transactionID, cancelToken, progress)
		{
			ApplicationID = applicationID;
			ShareDirectory = shareDirectory;
		}

		public string ApplicationID { get; private set; }

		public string ShareDirectory { get; private set; }
	}

	/// <summary>
	/// Wrap one package: the package file, where the wrapped package goes and the template used.
	/// </summary>
	public class PackageWrapActionData : ImportActionData
	{
		public PackageWrapActionData(string fileName, string targetDirectory, string templateDirectory, Guid transactionID, CancellationToken cancelToken, IProgressReport progress, Dictionary<string, string> customData)
			: base(fileName, transactionID, cancelToken, progress, customData)
		{
			TargetDirectory = targetDirectory;
			TemplateDirectory = templateDirectory;
		}

		public string TargetDirectory { get; private set; }

		public string TemplateDirectory { get; private set; }
	}

	/// <summary>
	/// The outcome of publishing one package.
	/// </summary>
	public class PublishResult
	{
		public PublishResult(IImportData data, bool result, string message)
		{
			Data = data;
			Result = result;
			Message = message;
		}

		public IImportData Data { get; private set; }

		public bool Result { get; private set; }

		public string Message { get; private set; }
	}

	/// <summary>
	/// Publish the packages of one catalog application to a distribution system. The publishing
	/// plug-in records each package's outcome with AddProcessedResult.
	/// </summary>
	public class PublishActionData : BaseActionData
	{
		private readonly List<PublishResult> _results = new List<PublishResult>();
		private readonly Action<PublishResult> _onProcessed;

		public PublishActionData(Guid transactionID, CancellationToken cancelToken, IProgressReport progress, IEnumerable<IImportData> packageData, string shareDirectory, string targetGroup, int catalogGroupID, bool dependentApplication, Action<PublishResult> onProcessed = null)
			: base(transactionID, cancelToken, progress)
		{
			PackageData = (packageData ?? Enumerable.Empty<IImportData>()).ToList();
			ShareDirectory = shareDirectory;
			TargetGroup = targetGroup;
			CatalogGroupID = catalogGroupID;
			DependentApplication = dependentApplication;
			_onProcessed = onProcessed;
		}

		public List<IImportData> PackageData { get; private set; }

		public string ShareDirectory { get; private set; }

		public string TargetGroup { get; private set; }

		public int CatalogGroupID { get; private set; }

		/// <summary>
		/// The application is published because another one depends on it.
		/// </summary>
		public bool DependentApplication { get; private set; }

		public void AddProcessedResult(IImportData data, bool result, string message)
		{
			var processed = new PublishResult(data, result, message);
			lock (_results)
				_results.Add(processed);
			if (_onProcessed != null)
				_onProcessed(processed);
		}

		public IEnumerable<PublishResult> GetProcessedResults()
		{
			lock (_results)
				return _results.ToList();
		}
	}

	/// <summary>
	/// What a distribution system reports after a publish.
	/// </summary>
	public class DistributionResult
	{
		public bool IsPublishSuccessful { get; set; }

		public string ApplicationID { get; set; }

		public string ApplicationScopeID { get; set; }

		public string CustomID { get; set; }

		public int Version { get; set; }

		public string DistributionSystemVersion { get; set; }

		public int BuildMajor { get; set; }

		// What the distribution system made for each catalog object, by catalog id: its id there.

		public Dictionary<int, string> DeploymentTypeIDs { get; set; } = new Dictionary<int, string>();

		public Dictionary<int, string> CustomRequirementTemplateIDs { get; set; } = new Dictionary<int, string>();

		public Dictionary<int, string> CustomRequirementTemplateMetaDataIDs { get; set; } = new Dictionary<int, string>();

		public Dictionary<int, string> AppVEnvironmentIDs { get; set; } = new Dictionary<int, string>();

		/// <summary>
		/// For each App-V connection group, its ids there by name.
		/// </summary>
		public Dictionary<int, Dictionary<string, string>> AppvConnectionGroupIDs { get; set; } = new Dictionary<int, Dictionary<string, string>>();
	}

	/// <summary>
	/// How to reach a distribution system: its connection name, server and login, site, share,
	/// and any settings of its own.
	/// </summary>
	[Serializable]
	public class DeploymentCredentials
	{
		public DeploymentCredentials(string connectionName, string server, string userName, string password, string siteName, string shareDirectory, Dictionary<string, string> customData)
		{
			ConnectionName = connectionName;
			Server = server;
			UserName = userName;
			Password = password;
			SiteName = siteName;
			ShareDirectory = shareDirectory;
			CustomData = customData ?? new Dictionary<string, string>();
		}

		public string ConnectionName { get; private set; }
		public string Server { get; private set; }
		public string UserName { get; private set; }
		public string Password { get; private set; }
		public string SiteName { get; private set; }
		public string ShareDirectory { get; private set; }
		public Dictionary<string, string> CustomData { get; private set; }
	}
}
