using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Where and what to deploy: the named distribution connection, its server and share, and
	/// the application and target group.
	/// </summary>
	public interface IDeploymentData
	{
		string ConnectionName { get; set; }
		string SystemName { get; set; }
		string Server { get; set; }
		string SiteName { get; set; }
		string UserName { get; set; }
		string Password { get; set; }
		string ShareDirectory { get; set; }
		string ApplicationID { get; set; }
		string TargetGroup { get; set; }
		bool DependentApplication { get; set; }
		string PluginID { get; set; }
		Dictionary<string, string> CustomData { get; set; }
	}

	[DataContract]
	[Serializable]
	public class DeploymentData : IDeploymentData
	{
		public DeploymentData()
		{
			CustomData = new Dictionary<string, string>();
		}

		[DataMember]
		public string ConnectionName { get; set; }

		[DataMember]
		public string SystemName { get; set; }

		[DataMember]
		public string Server { get; set; }

		[DataMember]
		public string SiteName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string ShareDirectory { get; set; }

		[DataMember]
		public string ApplicationID { get; set; }

		[DataMember]
		public string TargetGroup { get; set; }

		[DataMember]
		public bool DependentApplication { get; set; }

		[DataMember]
		public string PluginID { get; set; }

		[DataMember]
		public Dictionary<string, string> CustomData { get; set; }

		/// <summary>
		/// A copy with its own custom data dictionary; null gives null.
		/// </summary>
		public static DeploymentData Clone(IDeploymentData source)
		{
			if (source == null)
				return null;

			return new DeploymentData
			{
				ConnectionName = source.ConnectionName,
				SystemName = source.SystemName,
				Server = source.Server,
				SiteName = source.SiteName,
				UserName = source.UserName,
				Password = source.Password,
				ShareDirectory = source.ShareDirectory,
				ApplicationID = source.ApplicationID,
				TargetGroup = source.TargetGroup,
				DependentApplication = source.DependentApplication,
				PluginID = source.PluginID,
				CustomData = source.CustomData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(source.CustomData)
			};
		}
	}

	/// <summary>
	/// One application to bring in from a distribution system.
	/// </summary>
	public interface IDeploymentImport
	{
		string ApplicationID { get; set; }
		string TargetASGroupPath { get; set; }
		string ConnectionName { get; set; }
		string Server { get; set; }
		string ShareDirectory { get; set; }
	}

	/// <summary>
	/// An import item is the deployment data of its receipt, so the import task reads it back from
	/// there (Receipt.DeploymentData as IDeploymentImport).
	/// </summary>
	[DataContract]
	[Serializable]
	public class DeploymentImportItem : DeploymentData, IDeploymentImport
	{
		[DataMember]
		public string TargetASGroupPath { get; set; }
	}
}
