using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace PluginInfo
{
	/// <summary>
	/// Base of the plug-ins that import installer packages (an msi, or a setup exe that may carry
	/// one). Besides the plug-in basics it keeps the current action's file and custom data, and
	/// gathers what both kinds of package share into catalog rows: the package's Windows
	/// Installer tables (csmsi&lt;Table&gt;), its setup files, PE header facts, Java use and
	/// documentation files.
	/// </summary>
	public abstract class BaseMsiImportPlugin : BasePlugin
	{
		private const string SetupFilesTable = "cstblSetupFiles";
		private const string PackagePropertiesTable = "cstblPackageProperties";
		private const string JavaSummaryTable = "ASCMPackageJavaSummary";
		private const string DocFilesStorage = "csPackageDocFiles";
		private static readonly string[] DocExtensions = { ".txt", ".rtf", ".pdf", ".doc", ".docx", ".htm", ".html" };

		protected BaseMsiImportPlugin(string name, string description, Guid id, string pluginVersion, AFActionType pluginAction)
			: base(name, description, id, pluginVersion, pluginAction)
		{
			CustomData = new Dictionary<string, string>();
		}

		/// <summary>
		/// The custom data of the current action (transforms, patches, command lines, support
		/// files), by name.
		/// </summary>
		protected Dictionary<string, string> CustomData { get; private set; }

		/// <summary>
		/// The catalog tables an import by this plug-in fills; the csmsi ones among them name the
		/// Windows Installer tables that are copied (LoadKnownTableMappings).
		/// </summary>
		public virtual IEnumerable<string> CustomDataForImport()
		{
			return Enumerable.Empty<string>();
		}

		#region Action

		/// <summary>
		/// Takes the transaction, progress, file and custom data of an action before the plug-in
		/// works on it.
		/// </summary>
		protected void InitAction(IActionData actionData)
		{
			TransactionID = actionData.TransactionID;
			ProgressReport = actionData.Progress as ProgressReport ?? new ProgressReport { TransactionID = actionData.TransactionID };

			var importAction = actionData as ImportActionData;
			if (importAction != null)
			{
				FileName = importAction.FileName;
				CustomData = importAction.CustomData;
			}
		}

		/// <summary>
		/// Sends a result to the caller as a data message (ValidateSupportFiles sends its verdicts
		/// this way).
		/// </summary>
		protected void ReportDataMessage(string message)
		{
			ReportMessage(TransactionMessageType.Data, message);
		}

		/// <summary>
		/// The icon of a file, as bytes; null when none can be read.
		/// </summary>
		protected byte[] GetFileIcon(string file)
		{
			try
			{
				return IconExtractor.ExtractFromFile(file);
			}
			catch (Exception ex)
			{
				Logging.logger.DebugFormat("No icon read from {0}: {1}", file, ex.Message);
				return null;
			}
		}

		#endregion

		#region Catalog rows of the package

		/// <summary>
		/// Adds rows to a catalog table of the import data, after any rows it has.
		/// </summary>
		private static void AddRows(IImportData importData, string table, List<Dictionary<string, object>> rows)
		{
			ICustomStorage storage;
			if (importData.Storage.TryGetValue(table, out storage))
				storage.Rows.AddRange(rows);
			else
				importData.AddToCatalog(new StorageSpecification(table, rows, true));
		}

		/// <summary>
		/// The package's identity (codes, version, name) as its cstblPackageProperties row.
		/// </summary>
		protected void AddPackagePropertiesTable(IImportData importData)
		{
			AddRows(importData, PackagePropertiesTable, new List<Dictionary<string, object>>
			{
				new Dictionary<string, object>
				{
					{ "PackageCode", importData.PackageCode },
					{ "ProductCode", importData.ProductCode },
					{ "ProductVersion", importData.ProductVersion },
					{ "UpgradeCode", importData.UpgradeCode },
					{ "ProductName", importData.ProductName }
				}
			});
		}

		/// <summary>
		/// Records the files of a folder as setup files of the package (cstblSetupFiles.Path): each
		/// path without its first prefixLength characters, so relative to the package's folder.
		/// </summary>
		protected void RegisterSetupFiles(IImportData importData, string directory, string searchPattern, int prefixLength, bool includeSubfolders)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				return;

			var rows = Directory.GetFiles(directory, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
				.Select(file => new Dictionary<string, object> { { "Path", file.Length > prefixLength ? file.Substring(prefixLength) : Path.GetFileName(file) } })
				.ToList();
			AddRows(importData, SetupFilesTable, rows);
			ReportMessage("\t{0} setup files registered", rows.Count);
		}

		/// <summary>
		/// Documentation files beside the package (read-me, licence and the like), stored with the
		/// package's data as csPackageDocFiles.File.
		/// </summary>
		protected void ImportDocFiles(IImportData importData)
		{
			string directory = Path.GetDirectoryName(FileName);
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				return;

			var rows = Directory.GetFiles(directory)
				.Where(file => DocExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
				.Select(file => new Dictionary<string, object> { { "File", Path.GetFileName(file) } })
				.ToList();
			if (rows.Any())
			{
				AddRows(importData, DocFilesStorage, rows);
				ReportMessage("\t{0} documentation files found", rows.Count);
			}
		}

		/// <summary>
		/// The PE header facts of the package file itself (see PeHeaderReaderExtensions).
		/// </summary>
		protected void ExtractPeHeaderInfo(IImportData importData)
		{
			var reader = new PeHeaderReader(FileName);
			if (reader.IsPEHeaderValid)
				ReportMessage(reader.FillPeHeaderInformation(FileName, 0, importData));
		}

		#endregion

		#region Java

		/// <summary>
		/// Summarises Java use in the files under a folder (a package's unpacked content) as the
		/// package's ASCMPackageJavaSummary row: Java runtimes it installs, and the JNLP, JAR,
		/// class and web files, applet/embed/object tags and required Java versions that show it
		/// needs one.
		/// </summary>
		protected void ExtractJavaSummaryInformation(IImportData importData, string directory)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				return;

			var summary = new JavaSummary();
			foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
			{
				summary.Add(Path.GetFileName(file), () => FileVersionInfo.GetVersionInfo(file).FileVersion, () => File.ReadAllText(file));
			}
			importData.AddToCatalog(summary.ToStorage());
		}

		/// <summary>
		/// Counts what tells of Java in a package's files. Contents and versions are asked for only
		/// for the files that need them.
		/// </summary>
		private class JavaSummary
		{
			private static readonly string[] RuntimeFiles = { "java.exe", "javaw.exe", "jvm.dll" };
			private static readonly Regex JnlpVersion = new Regex("<(?:j2se|java)\\b[^>]*\\bversion\\s*=\\s*\"([^\"]+)\"", RegexOptions.IgnoreCase);

			private readonly List<string> _installerVersions = new List<string>();
			private readonly List<string> _versionsRequired = new List<string>();
			private int _jnlp, _jar, _htm, _class, _applet, _embed, _object;

			public void Add(string fileName, Func<string> version, Func<string> content)
			{
				string extension = Path.GetExtension(fileName).ToLowerInvariant();
				if (RuntimeFiles.Contains(fileName, StringComparer.OrdinalIgnoreCase))
				{
					_installerVersions.Add(Read(version) ?? string.Empty);
				}
				else if (extension == ".jnlp")
				{
					_jnlp++;
					_versionsRequired.AddRange(JnlpVersion.Matches(Read(content) ?? string.Empty).Cast<Match>().Select(m => m.Groups[1].Value));
				}
				else if (extension == ".jar")
				{
					_jar++;
				}
				else if (extension == ".class")
				{
					_class++;
				}
				else if (extension == ".htm" || extension == ".html")
				{
					_htm++;
					string text = Read(content) ?? string.Empty;
					_applet += Regex.Matches(text, "<applet\\b", RegexOptions.IgnoreCase).Count;
					_embed += Regex.Matches(text, "<embed\\b", RegexOptions.IgnoreCase).Count;
					_object += Regex.Matches(text, "<object\\b", RegexOptions.IgnoreCase).Count;
				}
			}

			private static string Read(Func<string> value)
			{
				try
				{
					return value();
				}
				catch (Exception ex)
				{
					Logging.logger.Debug(ex.Message);
					return null;
				}
			}

			public StorageSpecification ToStorage()
			{
				var row = new Dictionary<string, object>
				{
					{ "InstallsJava", _installerVersions.Any() },
					{ "InstallerVersions", string.Join(";", _installerVersions.Where(v => v.Length > 0).Distinct()) },
					{ "RequiresJava", _jnlp + _jar + _class + _applet > 0 },
					{ "VersionsRequired", string.Join(";", _versionsRequired.Distinct()) },
					{ "JNLPCount", _jnlp },
					{ "JARCount", _jar },
					{ "HTMCount", _htm },
					{ "ClassCount", _class },
					{ "AppletTagCount", _applet },
					{ "EmbedTagCount", _embed },
					{ "ObjectTagCount", _object }
				};
				return new StorageSpecification(JavaSummaryTable, new List<Dictionary<string, object>> { row }, true);
			}
		}

		#endregion

		#region Windows Installer tables

		/// <summary>
		/// The Windows Installer tables this plug-in copies to the catalog, by table name: one for
		/// each csmsi table in CustomDataForImport.
		/// </summary>
		protected Dictionary<string, TableMapping> LoadKnownTableMappings()
		{
			var mappings = new Dictionary<string, TableMapping>(StringComparer.Ordinal);
			foreach (TableMapping mapping in CustomDataForImport().Select(TableMapping.FromCatalogTable).Where(m => m != null))
			{
				mappings[mapping.MsiTableName] = mapping;
			}
			return mappings;
		}

		/// <summary>
		/// Copies the rows of every mapped table the package has into the import data, except the
		/// tables the catalog is told to ignore (TableExclusionList, by either name). The File table
		/// goes through ProcessFileTable, which adds each file's target path; a Directory row gets
		/// its own target path (csFullPath).
		/// </summary>
		protected void ProcessPackageTables(IImportData importData, Dictionary<string, TableMapping> tableMappings, InstallPackage package, MsiDirectoryParser directoryParser)
		{
			directoryParser.Parse(package);

			var tables = new List<string> { "_Tables", "_Columns" };
			tables.AddRange(package.ExecuteStringQuery("SELECT `Name` FROM `_Tables`"));
			foreach (string table in tables.Distinct(StringComparer.Ordinal))
			{
				TableMapping mapping;
				if (!tableMappings.TryGetValue(table, out mapping))
				{
					Logging.logger.DebugFormat("Table {0} of {1} is not copied to the catalog", table, FileName);
					continue;
				}
				if (importData.TableExclusionList.Contains(table, StringComparer.OrdinalIgnoreCase) || importData.TableExclusionList.Contains(mapping.CatalogTableName, StringComparer.OrdinalIgnoreCase))
				{
					ReportMessage("\tTable {0} is on the ignore list", table);
					continue;
				}

				if (table == "File")
					ProcessFileTable(importData, package, directoryParser);
				else if (table == "Directory")
					AddRows(importData, mapping.CatalogTableName, TableMapping.ReadRows(package, table).Select(row => { row["csFullPath"] = directoryParser.GetTargetPath((string)row["Directory"]); return row; }).ToList());
				else
					AddRows(importData, mapping.CatalogTableName, TableMapping.ReadRows(package, table));
			}
		}

		/// <summary>
		/// The package's File table as csmsiFile rows, each with the file's target path
		/// (FilePath, from its component's directory and its long name), and the package's Java
		/// summary from the file names. Replaces rows an earlier pass gave.
		/// </summary>
		protected void ProcessFileTable(IImportData importData, InstallPackage package)
		{
			var directoryParser = new MsiDirectoryParser();
			directoryParser.Parse(package);
			ProcessFileTable(importData, package, directoryParser);
		}

		private void ProcessFileTable(IImportData importData, InstallPackage package, MsiDirectoryParser directoryParser)
		{
			var componentDirectories = new Dictionary<string, string>(StringComparer.Ordinal);
			if (package.ExecuteScalar("SELECT `Name` FROM `_Tables` WHERE `Name` = 'Component'") != null)
			{
				foreach (Dictionary<string, object> component in TableMapping.ReadRows(package, "Component"))
				{
					componentDirectories[(string)component["Component"]] = (string)component["Directory_"];
				}
			}

			List<Dictionary<string, object>> rows = TableMapping.ReadRows(package, "File");
			var summary = new JavaSummary();
			foreach (Dictionary<string, object> row in rows)
			{
				string longName = MsiDirectoryParser.TargetName((string)row["FileName"]);
				string directory;
				string directoryPath = componentDirectories.TryGetValue((string)row["Component_"], out directory) ? directoryParser.GetTargetPath(directory) : null;
				row["FilePath"] = directoryPath == null ? null : directoryPath + longName;
				summary.Add(longName, () => (string)row["Version"], () => null);
			}

			importData.AddToCatalog(new StorageSpecification(TableMapping.CatalogPrefix + "File", rows, true));
			importData.AddToCatalog(summary.ToStorage());
			ReportMessage("\t{0} files in the package", rows.Count);
		}

		#endregion
	}

	public static class PeHeaderReaderExtensions
	{
		private const string ApplicationTable = "cstblPEApplicationData";
		private const string DriverTable = "cstblPEDriverData";

		/// <summary>
		/// Adds a file's PE header facts (architecture, 16/32/64-bit, terminal-server aware,
		/// self-registering) as a row of cstblPEDriverData for a driver or cstblPEApplicationData
		/// otherwise, under the given package row id; returns a line that describes the file.
		/// </summary>
		public static string FillPeHeaderInformation(this PeHeaderReader reader, string file, int pkgRowId, IImportData importData)
		{
			string architecture = reader.Is64Bit ? "X64" : "X86";
			var row = new Dictionary<string, object>
			{
				{ "PkgRowID_", pkgRowId },
				{ "FileName", Path.GetFileName(file) },
				{ "Architecture", architecture },
				{ "Is16Bit", reader.Is16Bit },
				{ "Is32Bit", reader.Is32Bit },
				{ "Is64Bit", reader.Is64Bit },
				{ "IsTSAware", reader.IsTSAware },
				{ "IsSelfRegistering", reader.IsSelfRegistering }
			};
			importData.AddToCatalog(reader.IsDriver ? DriverTable : ApplicationTable, row, true);
			return string.Format("\t{0}: {1} {2}{3}", Path.GetFileName(file), architecture, reader.IsDriver ? "driver" : "application", reader.IsSelfRegistering ? ", self-registering" : string.Empty);
		}
	}
}
