using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace PluginInfo
{
	/// <summary>
	/// Which catalog table holds the rows of one Windows Installer table: csmsi&lt;Table&gt;, and
	/// csmsisys_&lt;Table&gt; for the system tables whose names start with "_" (_Tables, _Columns,
	/// _Validation).
	/// </summary>
	public class TableMapping
	{
		public const string CatalogPrefix = "csmsi";
		private const string SystemPrefix = "sys";

		public TableMapping(string msiTableName, string catalogTableName)
		{
			MsiTableName = msiTableName;
			CatalogTableName = catalogTableName;
		}

		public string MsiTableName { get; private set; }

		public string CatalogTableName { get; private set; }

		/// <summary>
		/// The mapping for a catalog table name such as "csmsiFile" or "csmsisys_Tables"; null for a
		/// name that is not a csmsi table.
		/// </summary>
		public static TableMapping FromCatalogTable(string catalogTableName)
		{
			if (string.IsNullOrEmpty(catalogTableName) || catalogTableName.Length <= CatalogPrefix.Length || !catalogTableName.StartsWith(CatalogPrefix, StringComparison.OrdinalIgnoreCase))
				return null;

			string msiTableName = catalogTableName.Substring(CatalogPrefix.Length);
			if (msiTableName.StartsWith(SystemPrefix + "_", StringComparison.Ordinal))
				msiTableName = msiTableName.Substring(SystemPrefix.Length);
			return new TableMapping(msiTableName, catalogTableName);
		}

		/// <summary>
		/// All rows of a table of the database, each as column name and value (strings, ints and
		/// nulls). Stream columns are left out: their data is not copied to the catalog.
		/// </summary>
		public static List<Dictionary<string, object>> ReadRows(Database database, string msiTableName)
		{
			var rows = new List<Dictionary<string, object>>();
			using (View view = database.OpenView("SELECT * FROM `{0}`", msiTableName))
			{
				view.Execute();
				IList<ColumnInfo> columns = view.Columns;
				foreach (Record record in view)
				{
					using (record)
					{
						var row = new Dictionary<string, object>();
						for (int i = 0; i < columns.Count; i++)
						{
							if (columns[i].Type != typeof(Stream))
								row[columns[i].Name] = record[i + 1];
						}
						rows.Add(row);
					}
				}
			}
			return rows;
		}
	}

	/// <summary>
	/// Resolves the Directory table of a package into target paths, such as
	/// "[ProgramFilesFolder]Vendor\Product\" for INSTALLDIR. A root directory, and a directory
	/// named after a system folder property (ProgramFilesFolder, SystemFolder, WindowsVolume, ...),
	/// is written as its property reference, which Windows Installer resolves at install time.
	/// </summary>
	public class MsiDirectoryParser
	{
		private readonly Dictionary<string, KeyValuePair<string, string>> _directories = new Dictionary<string, KeyValuePair<string, string>>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> _paths = new Dictionary<string, string>(StringComparer.Ordinal);

		/// <summary>
		/// Reads the package's Directory table; a package without one leaves every path unknown.
		/// </summary>
		public void Parse(Database database)
		{
			_directories.Clear();
			_paths.Clear();
			if (database.ExecuteScalar("SELECT `Name` FROM `_Tables` WHERE `Name` = 'Directory'") == null)
				return;

			foreach (Dictionary<string, object> row in TableMapping.ReadRows(database, "Directory"))
			{
				_directories[(string)row["Directory"]] = new KeyValuePair<string, string>((string)row["Directory_Parent"], (string)row["DefaultDir"]);
			}
		}

		/// <summary>
		/// The target path of a directory, ending in "\"; null for a directory the table does not
		/// have (or one whose parents loop).
		/// </summary>
		public string GetTargetPath(string directory)
		{
			return GetTargetPath(directory, 0);
		}

		private string GetTargetPath(string directory, int depth)
		{
			string path;
			KeyValuePair<string, string> entry;
			if (directory == null || depth > _directories.Count || !_directories.TryGetValue(directory, out entry))
				return null;
			if (_paths.TryGetValue(directory, out path))
				return path;

			string parent = entry.Key;
			if (string.IsNullOrEmpty(parent) || parent == directory || IsSystemFolder(directory))
			{
				path = "[" + directory + "]";
			}
			else
			{
				string parentPath = GetTargetPath(parent, depth + 1);
				if (parentPath == null)
					return null;
				string name = TargetName(entry.Value);
				path = name == "." ? parentPath : parentPath + name + "\\";
			}
			_paths[directory] = path;
			return path;
		}

		private static bool IsSystemFolder(string directory)
		{
			return directory.EndsWith("Folder", StringComparison.Ordinal) || directory == "WindowsVolume";
		}

		/// <summary>
		/// The long target name of a DefaultDir value ("target:source", each "short|long").
		/// </summary>
		public static string TargetName(string defaultDir)
		{
			string target = (defaultDir ?? string.Empty).Split(':')[0];
			int bar = target.IndexOf('|');
			return bar >= 0 ? target.Substring(bar + 1) : target;
		}
	}
}
