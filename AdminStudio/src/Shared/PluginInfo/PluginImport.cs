using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PluginInfo
{
	/// <summary>
	/// The import data of one package file, and what the catalog knows of the plug-in and
	/// application it goes with.
	/// </summary>
	public class PluginImport : AdminStudio.ApplicationFramework.SharedObjects.ImportData
	{
		public PluginImport()
		{
		}

		public PluginImport(string fileName) : this(fileName, true)
		{
		}

		/// <summary>
		/// With readFileInformation, the file's date is read from disk when the file is there;
		/// data rebuilt from the catalog passes false.
		/// </summary>
		public PluginImport(string fileName, bool readFileInformation)
		{
			FileName = fileName;
			// The folder the package came from, which the catalog and the repository join with
			// the file name.
			OriginalPackageLocation = string.IsNullOrEmpty(fileName) ? fileName : Path.GetDirectoryName(fileName);
			OriginalMSIFileName = Path.GetFileName(fileName);
			if (readFileInformation && !string.IsNullOrEmpty(fileName) && File.Exists(fileName))
				FileModifiedDate = File.GetLastWriteTime(fileName);
		}

		/// <summary>
		/// The plug-in that imported the package.
		/// </summary>
		public Guid PluginID { get; set; }

		public int TemplateID { get; set; }

		/// <summary>
		/// Names of the application's categories.
		/// </summary>
		public string Categories { get; set; }

		/// <summary>
		/// Where a publishing plug-in takes the package from.
		/// </summary>
		public GetPackagePathUOW GetPackagePath { get; set; }
	}

	/// <summary>
	/// Ways to add catalog rows to import data.
	/// </summary>
	public static class ImportDataExtension
	{
		/// <summary>
		/// Adds or replaces a whole table of rows.
		/// </summary>
		public static void AddToCatalog(this IImportData importData, ICustomStorage storage)
		{
			if (storage == null)
				return;
			importData.Storage[storage.StorageName] = storage;
		}

		/// <summary>
		/// Adds one row to a table. A row of a single value keyed by name (as stored package data
		/// is) replaces an existing entry of that name only when overwrite is set; other rows are
		/// added.
		/// </summary>
		public static void AddToCatalog(this IImportData importData, string storageName, Dictionary<string, object> row, bool overwrite)
		{
			if (row == null)
				return;

			ICustomStorage storage;
			if (!importData.Storage.TryGetValue(storageName, out storage))
			{
				storage = new StorageSpecification(storageName);
				importData.Storage[storageName] = storage;
			}

			if (row.Count == 1)
			{
				string key = row.Keys.First();
				Dictionary<string, object> existing = storage.Rows.FirstOrDefault(r => r.Count == 1 && r.ContainsKey(key));
				if (existing != null)
				{
					if (overwrite)
						existing[key] = row[key];
					return;
				}
			}

			storage.Rows.Add(row);
		}

		public static void AddToCatalog(this IImportData importData, string storageName, IEnumerable<Dictionary<string, object>> rows, bool overwrite)
		{
			if (rows == null)
				return;
			foreach (Dictionary<string, object> row in rows.ToList())
				importData.AddToCatalog(storageName, row, overwrite);
		}
	}
}
