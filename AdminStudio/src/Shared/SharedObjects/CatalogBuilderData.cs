using System;
using System.Runtime.Serialization;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Software repository settings of a new catalog.
	/// </summary>
	[DataContract]
	[Serializable]
	public class SoftRepData
	{
		[DataMember]
		public bool SoftRepEnabled { get; set; }

		[DataMember]
		public string User { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string Path { get; set; }
	}

	/// <summary>
	/// Ask for a catalog to be created, or for the connected one to be upgraded.
	/// </summary>
	public interface ICatalogBuilderData
	{
		bool IsUpgrade { get; set; }
		string CatalogName { get; set; }
		string ScriptPath { get; set; }
		bool IsSubscriberCatalog { get; set; }
		SoftRepData SoftRepData { get; set; }
	}

	[DataContract]
	[Serializable]
	public class CatalogBuilderData : ICatalogBuilderData
	{
		public CatalogBuilderData()
		{
			SoftRepData = new SoftRepData();
		}

		[DataMember]
		public bool IsUpgrade { get; set; }

		[DataMember]
		public string CatalogName { get; set; }

		/// <summary>
		/// Folder of the catalog scripts; empty means the product's own.
		/// </summary>
		[DataMember]
		public string ScriptPath { get; set; }

		[DataMember]
		public bool IsSubscriberCatalog { get; set; }

		[DataMember]
		public SoftRepData SoftRepData { get; set; }
	}
}
