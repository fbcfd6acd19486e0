using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

using AdminStudio.Utilities.Provider.Catalog;

namespace AdminStudio.Utilities.Provider
{
	/// <summary>
	/// Records the portable-executable files of a package in the catalog (cstblPEBasicData): one
	/// row per executable image found in the package's source folder and below it, keyed by its
	/// path relative to that folder, with its name and architecture.
	/// </summary>
	public static class PEImporter
	{
		private static readonly string[] PeExtensions = { ".exe", ".dll", ".ocx", ".sys", ".cpl", ".drv", ".scr" };

		private const string InsertSql = "INSERT INTO cstblPEBasicData (PkgRowId_, FileKey, Name, Architecture) VALUES (@pkgRowId, @fileKey, @name, @architecture)";

		/// <summary>
		/// packagePath is the package file (an MSI with its uncompressed source image beside
		/// it); connectionString is a catalog connection string, with or without its XPO provider
		/// key. Returns the number of rows written.
		/// </summary>
		public static int ImportPEData(uint pkgRowID, string packagePath, string connectionString)
		{
			string folder = Path.GetDirectoryName(packagePath);
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				return 0;
			}

			string sqlConnectionString = WithoutProvider(connectionString);
			int written = 0;
			foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
												.Where(f => PeExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)))
			{
				var reader = new PeHeaderReader(file);
				if (!reader.IsPEHeaderValid)
				{
					continue;
				}

				var parameters = new List<IDataParameter>
				{
					new SqlParameter("@pkgRowId", (int)pkgRowID),
					new SqlParameter("@fileKey", file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, '\\', '/')),
					new SqlParameter("@name", Path.GetFileName(file)),
					new SqlParameter("@architecture", reader.Is64Bit ? "x64" : reader.Is32Bit ? "x86" : reader.Is16Bit ? "16-bit" : string.Empty)
				};

				if (AdoHelper.ExecuteNonQuery(sqlConnectionString, InsertSql, parameters) != null)
				{
					written++;
				}
			}

			return written;
		}

		/// <summary>
		/// Drops the XpoProvider and Provider keys, which SqlClient does not take.
		/// </summary>
		private static string WithoutProvider(string connectionString)
		{
			var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
			builder.Remove("XpoProvider");
			builder.Remove("Provider");
			return builder.ConnectionString;
		}
	}
}
