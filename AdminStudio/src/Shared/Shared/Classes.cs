using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.ApplicationFramework.Shared.Classes
{
	/// <summary>
	/// The common part of every piece of work handed to a plug-in: the transaction it belongs to,
	/// the token that stops it, and where its progress goes. The token and progress stay in the
	/// process; only the transaction id travels.
	/// </summary>
	[DataContract]
	[Serializable]
	public class BaseActionData : IActionData
	{
		[NonSerialized]
		private CancellationToken _cancelToken;

		[NonSerialized]
		private IProgressReport _progress;

		public BaseActionData()
		{
		}

		public BaseActionData(Guid transactionID, CancellationToken cancelToken, IProgressReport progress)
		{
			TransactionID = transactionID;
			_cancelToken = cancelToken;
			_progress = progress;
		}

		[DataMember]
		public Guid TransactionID { get; set; }

		public CancellationToken CancelToken
		{
			get { return _cancelToken; }
			set { _cancelToken = value; }
		}

		public IProgressReport Progress
		{
			get { return _progress; }
			set { _progress = value; }
		}
	}

	/// <summary>
	/// One kind of package a conversion plug-in makes or takes.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ConversionTargetInfo : IConversionTargetInfo
	{
		public ConversionTargetInfo()
		{
			SupportFiles = new List<string>();
		}

		public ConversionTargetInfo(string extension, string name, string description, Guid associatedPluginID, TargetType targetType) : this()
		{
			Extension = extension;
			Name = name;
			Description = description;
			AssociatedPluginID = associatedPluginID;
			TargetType = targetType;
		}

		[DataMember]
		public string Extension { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public Guid AssociatedPluginID { get; set; }

		[DataMember]
		public TargetType TargetType { get; set; }

		/// <summary>
		/// The package to convert, once it has been fetched from the catalog.
		/// </summary>
		[DataMember]
		public string PackagePath { get; set; }

		[DataMember]
		public List<string> SupportFiles { get; set; }

		/// <summary>
		/// Name pattern of the new package, such as "[ProductName]_Converted"; empty keeps the
		/// source name.
		/// </summary>
		[DataMember]
		public string NewPackageName { get; set; }

		[DataMember]
		public string OutputPath { get; set; }
	}

	/// <summary>
	/// A source package type and the types a conversion plug-in can make from it.
	/// </summary>
	[DataContract]
	[Serializable]
	[KnownType(typeof(ConversionTargetInfo))]
	public class ConversionInfo : IConversionInfo
	{
		public ConversionInfo()
		{
			TargetInfoList = new List<IConversionTargetInfo>();
		}

		public ConversionInfo(IConversionTargetInfo source, List<IConversionTargetInfo> targets)
		{
			Source = source;
			TargetInfoList = targets ?? new List<IConversionTargetInfo>();
		}

		[DataMember]
		public IConversionTargetInfo Source { get; set; }

		[DataMember]
		public List<IConversionTargetInfo> TargetInfoList { get; set; }
	}

	/// <summary>
	/// Ask for a catalog package to be converted into the target type.
	/// </summary>
	[DataContract]
	[Serializable]
	[KnownType(typeof(ConversionTargetInfo))]
	public class DeploymentTypeConversionRequest : BaseActionData, IDeploymentTypeConversionRequest
	{
		public DeploymentTypeConversionRequest()
		{
			CustomData = new Dictionary<string, object>();
		}

		public DeploymentTypeConversionRequest(int packageID, ConversionTargetInfo target) : this()
		{
			PackageID = packageID;
			Target = target;
		}

		[DataMember]
		public int PackageID { get; set; }

		[DataMember]
		public IConversionTargetInfo Target { get; set; }

		/// <summary>
		/// For a suite, the child package the conversion works on.
		/// </summary>
		[DataMember]
		public string ChildPackagePath { get; set; }

		/// <summary>
		/// Package type flags of the source and of the result.
		/// </summary>
		[DataMember]
		public int ConvertedFrom { get; set; }

		[DataMember]
		public int ConvertedTo { get; set; }

		[DataMember]
		public int ConversionType { get; set; }

		[DataMember]
		public int ConversionHelperOutputData { get; set; }

		[DataMember]
		public int TransformOrMsiData { get; set; }

		[DataMember]
		public Dictionary<string, object> CustomData { get; set; }

		[DataMember]
		public int GroupID { get; set; }

		[DataMember]
		public string ConversionTargetGroup { get; set; }

		[DataMember]
		public PluginOption PluginOption { get; set; }
	}

	/// <summary>
	/// A plug-in as the catalog records it: the row its stored options belong to.
	/// </summary>
	[DataContract]
	[Serializable]
	public class PluginOption
	{
		[DataMember]
		public int OID { get; set; }
	}

	/// <summary>
	/// A conversion by repackaging, with the repackager's settings file and command line.
	/// </summary>
	[DataContract]
	[Serializable]
	public class AACDeploymentTypeConversionRequest : DeploymentTypeConversionRequest
	{
		public AACDeploymentTypeConversionRequest()
		{
		}

		public AACDeploymentTypeConversionRequest(int packageID, ConversionTargetInfo target) : base(packageID, target)
		{
		}

		[DataMember]
		public string AACSettings { get; set; }

		[DataMember]
		public string CommandLine { get; set; }
	}

	[DataContract]
	[Serializable]
	public class DeploymentTypeConversionRequestResult : IDeploymentTypeConversionRequestResult
	{
		[DataMember]
		public bool PackageConverted { get; set; }

		[DataMember]
		public bool PackageImported { get; set; }

		[DataMember]
		public string ConvertedPackagePath { get; set; }

		[DataMember]
		public string GroupPath { get; set; }
	}

	/// <summary>
	/// A file a conversion plug-in copies or moves, from where to where.
	/// </summary>
	[DataContract]
	[Serializable]
	public class FileOperationDetails
	{
		[DataMember]
		public string Source { get; set; }

		[DataMember]
		public string Destination { get; set; }
	}
}
