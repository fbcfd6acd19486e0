using System;
using System.Runtime.Serialization;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Where a converted or wrapped package is written, and under what name.
	/// </summary>
	[DataContract]
	[Serializable]
	public class PackageConversionData
	{
		[DataMember]
		public string TargetDirectory { get; set; }

		[DataMember]
		public string TargetPackageName { get; set; }
	}

	/// <summary>
	/// One package to convert, with the folder the result goes to.
	/// </summary>
	[DataContract]
	[Serializable]
	public class PackageConversionImportItem
	{
		[DataMember]
		public int PackageId { get; set; }

		[DataMember]
		public string GroupPath { get; set; }

		[DataMember]
		public PackageConversionData ConversionData { get; set; }
	}
}
