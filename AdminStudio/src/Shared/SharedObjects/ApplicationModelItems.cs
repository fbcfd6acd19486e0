using System;
using System.Collections.Generic;
using System.Linq;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Names the import data uses for its tables.
	/// </summary>
	public static class PluginConstants
	{
		/// <summary>
		/// Kinds of application model data that can be loaded with a package.
		/// </summary>
		public static class SpecTab
		{
			public const string Detections = "Detections";
			public const string Requirements = "Requirements";
			public const string MSIProperties = "MSI Properties";
		}
	}

	/// <summary>
	/// Catalog names of application model data: table names in the import data, and property
	/// names of the catalog model.
	/// </summary>
	public static class CatalogConst
	{
		public const string REQUIREMENT = "Requirement";
		public const string MSIPROPERTY = "MSIProperty";
		public const string MSIINSTALLER = "MsiInstaller";
		public const string PKGROWID = "PkgRowID_";
	}

	/// <summary>
	/// One item of application model data kept as a row of the import data. The row is the
	/// item's own: values set after AddTo show in it.
	/// </summary>
	public abstract class ImportDataItem
	{
		protected ImportDataItem()
		{
			Row = new Dictionary<string, object>();
			ItemID = Guid.NewGuid();
		}

		public Dictionary<string, object> Row { get; private set; }

		public Guid ItemID
		{
			get { return (Guid)Row["ItemID"]; }
			private set { Row["ItemID"] = value; }
		}

		public void AddTo(IImportData importData, string storageName)
		{
			ICustomStorage storage;
			if (!importData.Storage.TryGetValue(storageName, out storage))
			{
				storage = new StorageSpecification(storageName);
				importData.Storage[storageName] = storage;
			}
			if (!storage.Rows.Contains(Row))
				storage.Rows.Add(Row);
		}

		protected T Get<T>(string name)
		{
			object value;
			return Row.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}

		protected void Set(string name, object value)
		{
			Row[name] = value;
		}
	}

	/// <summary>
	/// A detection method group; its rules are DetectionComponents applied to it.
	/// </summary>
	public class Detection : ImportDataItem
	{
		public Detection()
		{
			Components = new List<DetectionComponent>();
		}

		public List<DetectionComponent> Components { get; private set; }
	}

	/// <summary>
	/// One detection rule: what it looks for, and the catalog id of the rule.
	/// </summary>
	public class DetectionComponent : ImportDataItem
	{
		public InPackageDetectionType InPackageDetectionType
		{
			get { return Get<InPackageDetectionType>("InPackageDetectionType"); }
			set { Set("InPackageDetectionType", value); }
		}

		public int DetectionTypeID
		{
			get { return Get<int>("DetectionTypeID"); }
			set { Set("DetectionTypeID", value); }
		}

		/// <summary>
		/// The group the rule belongs to.
		/// </summary>
		public Guid DetectionID
		{
			get { return Get<Guid>("DetectionID"); }
			private set { Set("DetectionID", value); }
		}

		public void ApplyTo(Detection detection)
		{
			DetectionID = detection.ItemID;
			if (!detection.Components.Contains(this))
				detection.Components.Add(this);
		}
	}

	public class Requirement : ImportDataItem
	{
		public string Source
		{
			get { return Get<string>("Source"); }
			set { Set("Source", value); }
		}

		public string Name
		{
			get { return Get<string>("Name"); }
			set { Set("Name", value); }
		}

		public string Description
		{
			get { return Get<string>("Description"); }
			set { Set("Description", value); }
		}
	}

	public class MSIProperty : ImportDataItem
	{
		public string Name
		{
			get { return Get<string>("Name"); }
			set { Set("Name", value); }
		}

		public string Value
		{
			get { return Get<string>("Value"); }
			set { Set("Value", value); }
		}
	}
}
