using System;
using System.Runtime.Serialization;
using AdminStudio.ApplicationFramework.Shared.Enumerations;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Ask for a package to be brought up to date after its plug-in changed.
	/// </summary>
	public interface IUpgradeData
	{
		int PackageId { get; set; }
		string UpgradeType { get; set; }
		string Path { get; set; }
	}

	[DataContract]
	[Serializable]
	public class UpgradeData : IUpgradeData
	{
		[DataMember]
		public int PackageId { get; set; }

		/// <summary>
		/// Name of the kind of update, such as "FeatureUpdate".
		/// </summary>
		[DataMember]
		public string UpgradeType { get; set; }

		/// <summary>
		/// Package file to read again; empty means the catalog's own copy.
		/// </summary>
		[DataMember]
		public string Path { get; set; }
	}

	/// <summary>
	/// Ask for a catalog package to be wrapped into another package type.
	/// </summary>
	public interface IWrapData
	{
		int SourcePackageId { get; set; }
		string TargetPath { get; set; }
		string TemplatePath { get; set; }
		TargetType TargetType { get; set; }
		int WrappedPackageId { get; set; }
		bool WrapOnImport { get; set; }
	}

	[DataContract]
	[Serializable]
	public class WrapData : IWrapData
	{
		[DataMember]
		public int SourcePackageId { get; set; }

		[DataMember]
		public string TargetPath { get; set; }

		[DataMember]
		public string TemplatePath { get; set; }

		[DataMember]
		public TargetType TargetType { get; set; }

		/// <summary>
		/// Catalog id of the wrapped package, once it is imported.
		/// </summary>
		[DataMember]
		public int WrappedPackageId { get; set; }

		[DataMember]
		public bool WrapOnImport { get; set; }
	}

	/// <summary>
	/// A connection test that no plug-in carries out, such as reaching a web service.
	/// </summary>
	public interface INonPluginTestConnectionData
	{
		string ConnectionName { get; set; }
		string Server { get; set; }
		string UserName { get; set; }
		string Password { get; set; }
	}

	[DataContract]
	[Serializable]
	public class NonPluginTestConnectionData : INonPluginTestConnectionData
	{
		[DataMember]
		public string ConnectionName { get; set; }

		[DataMember]
		public string Server { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }
	}

	/// <summary>
	/// Ask for a package feed action: list, preview, download or sync.
	/// </summary>
	[DataContract]
	[Serializable]
	public class PackageFeedRequestData
	{
		[DataMember]
		public PackageFeedRequestType RequestType { get; set; }

		[DataMember]
		public long PackageFeedId { get; set; }

		[DataMember]
		public string TargetPackageFolder { get; set; }

		[DataMember]
		public string FileName { get; set; }
	}

	/// <summary>
	/// Properties of the software identification tag written for a package.
	/// </summary>
	[DataContract]
	[Serializable]
	public class SoftwareTagData
	{
		[DataMember]
		public int PackageId { get; set; }

		[DataMember]
		public int RequireSoftwareEntitlement { get; set; }

		[DataMember]
		public string SoftwareCreatorRegId { get; set; }

		[DataMember]
		public string SoftwareCreatorName { get; set; }

		[DataMember]
		public string SoftwareLicensorRegId { get; set; }

		[DataMember]
		public string SoftwareLicensorName { get; set; }

		[DataMember]
		public string TagCreatorRegId { get; set; }

		[DataMember]
		public string TagCreatorName { get; set; }
	}

	/// <summary>
	/// How to log on to a distribution system or share: the current Windows user, or the
	/// given name and password.
	/// </summary>
	[DataContract]
	[Serializable]
	public class AuthenticationDetail
	{
		public AuthenticationDetail()
		{
		}

		public AuthenticationDetail(bool useWindowsAuthentication, string userName, string password)
		{
			UseWindowsAuthentication = useWindowsAuthentication;
			UserName = userName;
			Password = password;
		}

		[DataMember]
		public bool UseWindowsAuthentication { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }
	}

	/// <summary>
	/// Where one catalog application was deployed: its group, the ids the distribution system
	/// gave it, and the revision and date of the publish.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ApplicationDeploymentInfo
	{
		public ApplicationDeploymentInfo()
		{
		}

		public ApplicationDeploymentInfo(int groupId, string appId, string scopeId, string customId, int revision, string publishDate)
		{
			this.groupId = groupId;
			this.appId = appId;
			this.scopeId = scopeId;
			this.customId = customId;
			this.revision = revision;
			this.publishDate = publishDate;
		}

		[DataMember]
		public int groupId { get; set; }

		[DataMember]
		public string appId { get; set; }

		[DataMember]
		public string scopeId { get; set; }

		[DataMember]
		public string customId { get; set; }

		[DataMember]
		public int revision { get; set; }

		[DataMember]
		public string publishDate { get; set; }
	}
}
