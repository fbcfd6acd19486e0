using System;
using System.Collections.Generic;
using System.Threading;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Shared.Interfaces
{
	/// <summary>
	/// Progress of one transaction, as a plug-in or task reports it.
	/// </summary>
	public interface IProgressReport
	{
		Guid TransactionID { get; set; }
		int Start { get; set; }
		int End { get; set; }
		int StepSize { get; set; }
		int Current { get; set; }
		void UpdateProgress();
	}

	/// <summary>
	/// What every piece of work handed to a plug-in carries: the transaction it belongs to, a way
	/// to stop it, and where to report progress.
	/// </summary>
	public interface IActionData
	{
		Guid TransactionID { get; }
		CancellationToken CancelToken { get; }
		IProgressReport Progress { get; }
	}

	/// <summary>
	/// The controller as plug-ins see it: the way back for their messages and progress.
	/// </summary>
	public interface IAFController
	{
		void PostProgressEvent(IProgressReport progress);
		void PostMessageEvent(Guid id, string text);
		void PostMessageEvent(Guid id, string text, TransactionMessageType msgType);
	}

	/// <summary>
	/// One kind of package a conversion plug-in can make.
	/// </summary>
	public interface IConversionTargetInfo
	{
		string Extension { get; set; }
		string Name { get; set; }
		string Description { get; set; }
		Guid AssociatedPluginID { get; set; }
		TargetType TargetType { get; set; }
		string PackagePath { get; set; }
		List<string> SupportFiles { get; set; }
		string NewPackageName { get; set; }
		string OutputPath { get; set; }
	}

	/// <summary>
	/// One kind of package a conversion plug-in takes, and what it can make of it.
	/// </summary>
	public interface IConversionInfo
	{
		IConversionTargetInfo Source { get; set; }
		List<IConversionTargetInfo> TargetInfoList { get; set; }
	}

	/// <summary>
	/// Ask for a catalog package to be converted into another package type.
	/// </summary>
	public interface IDeploymentTypeConversionRequest : IActionData
	{
		int PackageID { get; set; }
		IConversionTargetInfo Target { get; set; }
		string ChildPackagePath { get; set; }
		int ConvertedFrom { get; set; }
		int ConvertedTo { get; set; }
		int ConversionType { get; set; }
		int ConversionHelperOutputData { get; set; }
		int TransformOrMsiData { get; set; }
		Dictionary<string, object> CustomData { get; set; }

		/// <summary>
		/// Catalog group of the application the package belongs to.
		/// </summary>
		int GroupID { get; set; }

		/// <summary>
		/// Where in the distribution system a converted package is published to.
		/// </summary>
		string ConversionTargetGroup { get; set; }

		/// <summary>
		/// The catalog's record of the conversion plug-in, whose stored options go with the
		/// request.
		/// </summary>
		Classes.PluginOption PluginOption { get; set; }
	}

	/// <summary>
	/// What became of a conversion: whether the package was made and imported, and where.
	/// </summary>
	public interface IDeploymentTypeConversionRequestResult
	{
		bool PackageConverted { get; set; }
		bool PackageImported { get; set; }
		string ConvertedPackagePath { get; set; }
		string GroupPath { get; set; }
	}
}
