using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// A plug-in as clients see it when they ask what can be imported, deployed or converted. It
	/// extends the utilities' light plug-in record (id, name, description, extensions), so both
	/// describe a plug-in the same way. Plain public properties, so it travels to clients as is.
	/// </summary>
	public class SupportedPlugin : SupportedPluginLite
	{
		public SupportedPlugin()
		{
			SupportData = new List<PluginExtraSupport>();
			SupportedInterfaces = new List<string>();
		}

		public SupportedPlugin(string name, string description, string extensions, byte[] icon, string pluginVersion, List<PluginExtraSupport> supportData, AFActionType supportedAction, Guid pluginID, List<string> supportedInterfaces)
			: base(name, description, extensions, pluginID)
		{
			Icon = icon;
			PluginVersion = pluginVersion;
			SupportData = supportData ?? new List<PluginExtraSupport>();
			SupportedAction = supportedAction;
			SupportedInterfaces = supportedInterfaces ?? new List<string>();
		}

		public byte[] Icon { get; set; }

		public string PluginVersion { get; set; }

		/// <summary>
		/// Extra file types the plug-in takes beside its packages, such as transforms.
		/// </summary>
		public List<PluginExtraSupport> SupportData { get; set; }

		public AFActionType SupportedAction { get; set; }

		/// <summary>
		/// Names of the ISupport* interfaces the plug-in implements.
		/// </summary>
		public List<string> SupportedInterfaces { get; set; }
	}

	/// <summary>
	/// A conversion plug-in, with the conversions it offers.
	/// </summary>
	public class SupportedConversionPlugin : SupportedPlugin
	{
		public SupportedConversionPlugin()
		{
			ConversionInfoList = new List<IConversionInfo>();
		}

		public SupportedConversionPlugin(string name, string description, string extensions, byte[] icon, string pluginVersion, List<PluginExtraSupport> supportData, AFActionType supportedAction, Guid pluginID, List<string> supportedInterfaces, List<IConversionInfo> conversionInfoList)
			: base(name, description, extensions, icon, pluginVersion, supportData, supportedAction, pluginID, supportedInterfaces)
		{
			ConversionInfoList = conversionInfoList ?? new List<IConversionInfo>();
		}

		public List<IConversionInfo> ConversionInfoList { get; set; }
	}

	/// <summary>
	/// One imported package waiting for the catalog writer: the writer sets Data.PackageId when
	/// the package is stored, under a lock on Data.
	/// </summary>
	public class DataImportQueue
	{
		public DataImportQueue(Guid pluginID, IImportData data, IFNConnectionInfo connection, Guid receiptID)
		{
			PluginID = pluginID;
			Data = data;
			Connection = connection;
			ReceiptID = receiptID;
		}

		public Guid PluginID { get; private set; }

		public IImportData Data { get; private set; }

		public IFNConnectionInfo Connection { get; private set; }

		public Guid ReceiptID { get; private set; }
	}
}
