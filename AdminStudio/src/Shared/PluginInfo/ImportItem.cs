using System;
using System.Collections;
using System.Runtime.Serialization;

namespace PluginInfo
{
	/// <summary>
	/// One file or URL to import, the group it goes to, and extra import data (transforms,
	/// patches, command lines, web credentials) as name and value pairs.
	/// </summary>
	public interface IImportItem
	{
		string Path { get; set; }
		string GroupPath { get; set; }
		Hashtable Metadata { get; set; }
		int ExistingPackageId { get; set; }
		bool GenerateSoftwareTag { get; set; }
		bool EnforceDuplicateDetection { get; set; }
	}

	[DataContract]
	[Serializable]
	public class ImportItem : IImportItem
	{
		public ImportItem()
		{
			Metadata = new Hashtable();
		}

		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public string GroupPath { get; set; }

		[DataMember]
		public Hashtable Metadata { get; set; }

		/// <summary>
		/// Catalog id of the package this import replaces; 0 for a new package.
		/// </summary>
		[DataMember]
		public int ExistingPackageId { get; set; }

		[DataMember]
		public bool GenerateSoftwareTag { get; set; }

		[DataMember]
		public bool EnforceDuplicateDetection { get; set; }
	}
}
