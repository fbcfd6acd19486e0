/*
 * Wraps one plugin type for the controller. Register builds a prototype instance, copies the
 * registration data returned by its Initialize, and records the names of the capability interfaces
 * the prototype implements. The other members read from that prototype, so Register must run
 * first. GetInstance hands callers either the shared prototype or a fresh instance, depending on
 * ThreadSafe.
 */
using System;
using System.Collections.Generic;
using PluginInfo;
using System.Reflection;
using PluginInfo.Enums;
using AdminStudio.ApplicationFramework.Shared.Interfaces;

namespace AdminStudio.ApplicationFramework.Controller
{
	/// <summary>
	/// Class that manages the plugin access and instantiation
	/// </summary>
	public class AvailablePlugins : RegisteredPlugin
	{
		#region Properties

		private BasePlugin Instance { get; set; }
		public int Priority { get; set; }
		public AppDomain PluginDomain { get; set; }

		/// <summary>
		/// Gets or sets the .Net native assembly path
		/// </summary>
		public string AssemblyPath { get; set; }

		#endregion

		/// <summary>
		/// Case-insensitive substring test on the whole extension list, so with FileExtensions
		/// msi,msp both msi and ms match.
		/// </summary>
		public bool ContainsExtension(string extension)
		{
			return FileExtensions.ToUpper().Contains(extension.ToUpper());
		}

		/// <summary>
		/// Overwrites this object's registration fields with those of rp.
		/// </summary>
		private void CopyFrom(RegisteredPlugin rp)
		{
			ID = rp.ID;
			Description = rp.Description;
			Dll = rp.Dll;
			PluginName = rp.PluginName;
			// The extension list is taken from FileExtensions of the registration data.
			FileExtensions = rp.FileExtensions;
			ThreadSafe = rp.ThreadSafe;
			Icon = rp.Icon;
			PluginVersion = rp.PluginVersion;
			SupportData = rp.SupportData;
		}

		/// <summary>
		/// Registers the plugin with the AFController
		/// </summary>
		/// <param name="plugin">plugin object reference</param>
		/// <param name="af">ADminStudio.ApplicationFramework.Controller.AFController instance</param>
		public void Register(BasePlugin plugin, AFController af)
		{
			// Only the type of the passed plugin is used: a new instance is created, which needs a
			// public parameterless constructor.
			Instance = (BasePlugin)Activator.CreateInstance(plugin.GetType());
			Instance.AFController = af;
			SupportedAction = Instance.PluginAction;
			CopyFrom(Instance.Initialize());

			// Find all interfaces this plugin supports
			AddToSupportedInterfaces(typeof(ISupportImport));
			AddToSupportedInterfaces(typeof(ISupportFileImport));
			AddToSupportedInterfaces(typeof(ISupportDeepLinkImport));
			AddToSupportedInterfaces(typeof(ISupportPublish));
			AddToSupportedInterfaces(typeof(ISupportDistributionImport));
			AddToSupportedInterfaces(typeof(ISupportApplicationTree));
			AddToSupportedInterfaces(typeof(ISupportTest));
			AddToSupportedInterfaces(typeof(ISupportFix));
			AddToSupportedInterfaces(typeof(ISupportCatalog));
			AddToSupportedInterfaces(typeof(ISupportTestConnection));
            AddToSupportedInterfaces(typeof(ISupportSupportFileValidation));
            AddToSupportedInterfaces(typeof(ISupportDynamicUI));
            AddToSupportedInterfaces(typeof(ISupportSharePath));
            AddToSupportedInterfaces(typeof(ISupportSecurityPatchImport));
            AddToSupportedInterfaces(typeof(ISupportEnterprisePolicyImport));
            AddToSupportedInterfaces(typeof(ISupportPackageConversion));
            AddToSupportedInterfaces(typeof(ISupportDeploymentTypeConversion));
            AddToSupportedInterfaces(typeof(ISupportCustomStartupData));
            AddToSupportedInterfaces(typeof(ISupportPluginOptions));
            AddToSupportedInterfaces(typeof(ISupportDeploymentCustomData));
            AddToSupportedInterfaces(typeof(ISupportAACOptions));
            AddToSupportedInterfaces(typeof(ISupportPluginUpgrade));
            AddToSupportedInterfaces(typeof(ISupportPackageFeedImport));
		}

		/// <summary>
		/// Adds the short type name only for interfaces the prototype implements.
		/// </summary>
		private void AddToSupportedInterfaces(Type t)
		{
			if (SupportsInterface(t))
				SupportedInterfaces.Add(t.Name);
		}
		/// <summary>
		/// True when the prototype's runtime type implements or derives from interfaceType.
		/// </summary>
		public bool SupportsInterface(Type interfaceType)
		{
			Type type = Instance.GetType();
			return interfaceType.IsAssignableFrom(type);
		}

		/// <summary>
		/// Returns the plugin's catalog script extensions
		/// </summary>
		/// <param name="isUpgrade">indicates whether or not it is for an upgrade situation</param>
		/// <returns>catalog upgrade script</returns>
		public string GetScript(bool isUpgrade)
		{
			// isUpgrade selects the upgrade script, otherwise the creation script is returned.
			return isUpgrade ? Instance.CatalogUpgradeScript() : Instance.CatalogCreationScript();
		}

		public List<IConversionInfo> ConversionInfoList
		{
			get
			{
                // Null when the plugin does not implement ISupportDeploymentTypeConversion.
                return (Instance as ISupportDeploymentTypeConversion)?.ConversionInfoList;
			}
		}

		public List<string> GetRequiredObjects()
		{
			return Instance.RequiredObjects();
		}

		/// <summary>
		/// A thread-safe plugin returns the shared prototype, which keeps the controller given to
		/// Register rather than parentController. Otherwise each call builds a new instance bound
		/// to parentController.
		/// </summary>
		public BasePlugin GetInstance(AFController parentController)
		{
			AdminStudio.Utilities.MethodHelper.ParamNullCheck(parentController);
			BasePlugin instance = null;
			if (ThreadSafe)
				instance = Instance;
			else
			{
				instance = (BasePlugin)Activator.CreateInstance(Instance.GetType());
				instance.AFController = parentController;
			}

			return instance;
		}
	}
}
