// Stand-in for the SCCM SDK settings model (Microsoft.ConfigurationManagement.DesiredConfigurationManagement):
// registry root keys, configuration items and the setting base classes the catalog model derives from.
using System;
using System.Xml;

namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement
{
	/// <summary>Registry hive of a detection clause or setting.</summary>
	public enum RegistryRootKey
	{
		ClassesRoot,
		CurrentConfig,
		CurrentUser,
		LocalMachine,
		Users
	}

	/// <summary>Where a setting's value is discovered from.</summary>
	public enum ConfigurationItemSettingSourceType
	{
	}

	/// <summary>The configuration item that owns settings.</summary>
	[Serializable]
	public class ConfigurationItem
	{
	}

	/// <summary>Supplies localized texts when rules are read from XML.</summary>
	public interface IDcmLocalizedDataManager
	{
		/// <summary>Text for a resource id, or null when there is none.</summary>
		string GetLocalizedString(string resourceId);
	}

	/// <summary>A setting of a configuration item: its source type, its parent, and how it writes its discovery XML.</summary>
	[Serializable]
	public abstract class ConfigurationItemSetting
	{
		protected ConfigurationItemSetting(ConfigurationItemSettingSourceType sourceType, ConfigurationItem parentItem)
		{
			SourceType = sourceType;
			Parent = parentItem;
		}

		public ConfigurationItemSettingSourceType SourceType { get; }

		public ConfigurationItem Parent { get; }

		public abstract ConfigurationItemSetting Clone(ConfigurationItem parent);

		public abstract string Location { get; }

		protected abstract string NamePrefix { get; }

		protected abstract void GenerateDiscoverySourceXml(XmlWriter writer);
	}

	/// <summary>A setting with a single discovered value.</summary>
	[Serializable]
	public abstract class SimpleSetting : ConfigurationItemSetting
	{
		protected SimpleSetting(ConfigurationItem parentItem)
			: this(default(ConfigurationItemSettingSourceType), parentItem)
		{
		}

		protected SimpleSetting(ConfigurationItemSettingSourceType sourceType, ConfigurationItem parentItem)
			: base(sourceType, parentItem)
		{
		}
	}

	/// <summary>Display name and description of a rule.</summary>
	[Serializable]
	public class Annotation
	{
		public string DisplayName { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Reads an Annotation element: DisplayName and Description children carry their text in a Text
		/// attribute, or a ResourceId resolved through the localized data manager when one is given.
		/// </summary>
		internal static Annotation Read(System.Xml.XPath.XPathNavigator annotation, IDcmLocalizedDataManager localizedDataManager)
		{
			if (annotation == null)
				return null;
			return new Annotation
			{
				DisplayName = ReadText(annotation, "DisplayName", localizedDataManager),
				Description = ReadText(annotation, "Description", localizedDataManager)
			};
		}

		static string ReadText(System.Xml.XPath.XPathNavigator annotation, string name, IDcmLocalizedDataManager localizedDataManager)
		{
			System.Xml.XPath.XPathNavigator item = annotation.SelectSingleNode("*[local-name()='" + name + "']");
			if (item == null)
				return null;
			string text = item.GetAttribute("Text", string.Empty);
			string resourceId = item.GetAttribute("ResourceId", string.Empty);
			if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(resourceId) && localizedDataManager != null)
				text = localizedDataManager.GetLocalizedString(resourceId);
			return string.IsNullOrEmpty(text) ? item.Value : text;
		}
	}
}
