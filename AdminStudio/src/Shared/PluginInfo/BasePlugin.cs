using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;

namespace PluginInfo
{
	/// <summary>
	/// An extra file type a plug-in takes beside its packages, such as a transform for an msi.
	/// </summary>
	[DataContract]
	[Serializable]
	public class PluginExtraSupport
	{
		public PluginExtraSupport()
		{
		}

		public PluginExtraSupport(string extension, string description, bool isSupportFile)
		{
			Extension = extension;
			Description = description;
			IsSupportFile = isSupportFile;
		}

		[DataMember]
		public string Extension { get; set; }

		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// The file goes with a package rather than being imported on its own.
		/// </summary>
		[DataMember]
		public bool IsSupportFile { get; set; }
	}

	/// <summary>
	/// What a plug-in tells the controller about itself when it is loaded.
	/// </summary>
	public interface IRegisteredPlugin
	{
		Guid ID { get; }
		string PluginName { get; }
		string Description { get; }
		string Dll { get; }
		string FileExtensions { get; }
		byte[] Icon { get; }
		string PluginVersion { get; }
		bool ThreadSafe { get; }
		List<PluginExtraSupport> SupportData { get; }
		AFActionType SupportedAction { get; }
		List<string> SupportedInterfaces { get; }
	}

	public class RegisteredPlugin : IRegisteredPlugin
	{
		public RegisteredPlugin()
		{
			SupportData = new List<PluginExtraSupport>();
			SupportedInterfaces = new List<string>();
		}

		/// <param name="deploymentType">Extensions of the packages the plug-in handles, such as "msi".</param>
		public RegisteredPlugin(Guid id, string pluginName, string description, string dll, string deploymentType, byte[] icon, string pluginVersion, List<PluginExtraSupport> supportData, bool threadSafe, AFActionType supportedAction)
			: this()
		{
			ID = id;
			PluginName = pluginName;
			Description = description;
			Dll = dll;
			DeploymentType = deploymentType;
			FileExtensions = deploymentType;
			Icon = icon;
			PluginVersion = pluginVersion;
			SupportData = supportData ?? new List<PluginExtraSupport>();
			ThreadSafe = threadSafe;
			SupportedAction = supportedAction;
		}

		public Guid ID { get; set; }
		public string PluginName { get; set; }
		public string Description { get; set; }
		public string Dll { get; set; }

		/// <summary>
		/// The package extensions as the plug-in registered them.
		/// </summary>
		public string DeploymentType { get; set; }

		public string FileExtensions { get; set; }
		public byte[] Icon { get; set; }
		public string PluginVersion { get; set; }
		public bool ThreadSafe { get; set; }
		public List<PluginExtraSupport> SupportData { get; set; }
		public AFActionType SupportedAction { get; set; }

		/// <summary>
		/// Names of the ISupport* interfaces the plug-in implements.
		/// </summary>
		public List<string> SupportedInterfaces { get; set; }
	}

	/// <summary>
	/// Base of every plug-in. The controller finds plug-ins by this type in the Plugins folder,
	/// so a class deriving from it needs no export of its own. A plug-in says what it can do by
	/// the ISupport* interfaces it implements.
	/// </summary>
	[InheritedExport(typeof(BasePlugin))]
	public abstract class BasePlugin
	{
		protected BasePlugin()
		{
		}

		protected BasePlugin(string name, string description, Guid id, string pluginVersion, AFActionType pluginAction)
		{
			Name = name;
			Description = description;
			ID = id;
			PluginVersion = pluginVersion;
			PluginAction = pluginAction;
		}

		#region Identity

		public Guid ID { get; protected set; }

		public string Name { get; protected set; }

		public string Description { get; protected set; }

		public string PluginVersion { get; protected set; }

		public AFActionType PluginAction { get; protected set; }

		#endregion

		#region Run-time state

		/// <summary>
		/// The controller that loaded the plug-in; messages and progress go back through it.
		/// </summary>
		public IAFController AFController { get; set; }

		/// <summary>
		/// Catalog id of the distribution connection the plug-in works for, when it has one.
		/// </summary>
		public int PluginConnectionID { get; set; }

		/// <summary>
		/// Transaction the plug-in is working for; its messages carry this id.
		/// </summary>
		public Guid TransactionID { get; set; }

		/// <summary>
		/// The file being worked on.
		/// </summary>
		public string FileName { get; set; }

		public ProgressReport ProgressReport { get; set; }

		#endregion

		#region What a plug-in provides

		public abstract RegisteredPlugin Initialize();

		/// <summary>
		/// Whether the plug-in takes this file or URL; by default, whether its extension is one
		/// the plug-in registered.
		/// </summary>
		public virtual bool ValidateTarget(string target)
		{
			if (string.IsNullOrEmpty(target))
				return false;

			RegisteredPlugin registration = Initialize();
			string extension = Path.GetExtension(target).TrimStart('.');
			foreach (string supported in (registration.FileExtensions ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (string.Equals(supported.TrimStart('.', '*'), extension, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// SQL that makes the plug-in's own catalog tables; empty when it has none.
		/// </summary>
		public virtual string CatalogCreationScript()
		{
			return string.Empty;
		}

		/// <summary>
		/// SQL that brings the plug-in's catalog tables up to its version; empty when none.
		/// </summary>
		public virtual string CatalogUpgradeScript()
		{
			return string.Empty;
		}

		/// <summary>
		/// Catalog tables the plug-in needs loaded before it starts.
		/// </summary>
		public virtual List<string> RequiredObjects()
		{
			return new List<string>();
		}

		#endregion

		#region Reporting

		/// <summary>
		/// Posts a message for the current transaction; args, when given, are formatted into it.
		/// </summary>
		protected void ReportMessage(string message, params object[] args)
		{
			ReportMessage(TransactionMessageType.Info, message, args);
		}

		protected void ReportMessage(TransactionMessageType type, string message, params object[] args)
		{
			string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
			Logging.logger.Debug(text);
			if (AFController != null)
				AFController.PostMessageEvent(TransactionID, text, type);
		}

		protected void PostProgressEvent(IProgressReport progress)
		{
			if (AFController != null && progress != null)
				AFController.PostProgressEvent(progress);
		}

		/// <summary>
		/// An embedded 16 by 16 icon of the plug-in, as bytes; null when the resource is missing.
		/// </summary>
		protected static byte[] GetTypeIcon(string resourceName, Assembly assembly)
		{
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					return null;
				using (var copy = new MemoryStream())
				{
					stream.CopyTo(copy);
					return copy.ToArray();
				}
			}
		}

		#endregion
	}
}
