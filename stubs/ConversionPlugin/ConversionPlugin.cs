// Stand-in for the package conversion plug-in, which is shipped apart from this tree: the controller's
// PackageConversionTask hands it a catalog package to convert into another deployment type. Like the
// real one it repackages through the Automated Application Converter engine, here the engine stand-in,
// which can't repackage anything; so every conversion reports the engine's answer and ends unconverted.
// Only the members the controller reads: its registration, the conversions it offers, the two
// conversion calls, and its options page (the AAC settings file and output folder it converts with).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AutomatedApplicationConverter;
using PluginInfo;

namespace ConversionPlugin
{
	public class ConversionPlugin : BasePlugin, ISupportDeploymentTypeConversion, ISupportAACOptions, ISupportPluginOptions
	{
		public ConversionPlugin()
			: base("Automated Application Converter Plugin", "Converts Windows Installer and setup packages by repackaging them",
				new Guid("302c1e0a-5fe3-48cb-949f-4aed851cb716"), "1.0", AFActionType.Convert)
		{
		}

		public override RegisteredPlugin Initialize()
		{
			return new RegisteredPlugin(ID, Name, Description, "conversionplugin.dll", "msi,exe", null, PluginVersion, null, true, PluginAction);
		}

		/// <summary>
		/// A conversion names its package by catalog id, not by file, so there is no file to check
		/// here; ValidateConversionTarget checks the request.
		/// </summary>
		public override bool ValidateTarget(string target)
		{
			return true;
		}

		/// <summary>Windows Installer and setup packages become MSIX packages.</summary>
		public List<IConversionInfo> ConversionInfoList
		{
			get
			{
				return new[] { ".msi", ".exe" }.Select(extension => (IConversionInfo)new ConversionInfo(
					new ConversionTargetInfo(extension, extension.TrimStart('.').ToUpperInvariant() + " package", "A package to repackage", ID, TargetType.EXE),
					new List<IConversionTargetInfo> { new ConversionTargetInfo(".msix", "MSIX package", "The package repackaged as an MSIX package", ID, TargetType.WindowsAppx) })).ToList();
			}
		}

		public bool ValidateConversionTarget(IDeploymentTypeConversionRequest request)
		{
			return request?.Target != null && ConversionInfoList.Any(conversion => conversion.TargetInfoList.Any(target => target.TargetType == request.Target.TargetType));
		}

		/// <summary>
		/// Repackages the request's package (a suite's child package when one is named) with the
		/// request's AAC settings; the engine's messages go to the request's transaction.
		/// </summary>
		public IDeploymentTypeConversionRequestResult ConvertPackage(IDeploymentTypeConversionRequest request)
		{
			TransactionID = request.TransactionID;
			string package = string.IsNullOrEmpty(request.ChildPackagePath) ? request.Target.PackagePath : request.ChildPackagePath;
			var engine = new ConversionEngine();
			engine.Message += text => ReportMessage(text);
			bool converted = engine.Repackage(package, (request as AACDeploymentTypeConversionRequest)?.AACSettings);
			return new DeploymentTypeConversionRequestResult { PackageConverted = converted };
		}

		/// <summary>The plug-in's options, editable, with empty defaults; sent to the asking transaction as its data.</summary>
		public string GetPluginOptionsView(BaseActionData actionData)
		{
			string view = new XElement("DisplayableFeatures",
				Feature("AACSettings", "AAC settings file"),
				Feature("OutputPath", "Output folder")).ToString();
			TransactionID = actionData.TransactionID;
			ReportMessage(TransactionMessageType.Data, view);
			return view;
		}

		private static XElement Feature(string name, string displayName)
		{
			return new XElement("DisplayableFeature",
				new XElement("Name", name), new XElement("DisplayName", displayName),
				new XElement("Category", "Options"), new XElement("CategoryDisplayName", "Options"),
				new XElement("Edit", "true"), new XElement("Type", "string"), new XElement("Value", string.Empty));
		}
	}
}
