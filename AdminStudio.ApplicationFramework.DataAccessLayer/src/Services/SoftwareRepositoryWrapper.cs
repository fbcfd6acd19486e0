using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

using AdminStudio.Utilities;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.Wrappers
{
	/// <summary>
	/// The repository area a package's files go to, which decides its folder under the
	/// repository root.
	/// </summary>
	public enum ManagedRepositoryType
	{
		File,
		Msi,
		Swd,
		Cab,
		WindowsAppV,
		SoftwareRepository
	}

	public sealed class RepositoryImportOptions
	{
		public RepositoryImportOptions()
		{
			FileExclusions = new List<string>();
			Transforms = new List<string>();
		}

		public int PackageRowId { get; set; }

		/// <summary>
		/// The package file; with FullDirectoryCopy its whole folder is copied.
		/// </summary>
		public string FilePath { get; set; }

		public bool FullDirectoryCopy { get; set; }
		public ManagedRepositoryType RepositoryType { get; set; }

		/// <summary>
		/// File names (without extension, any case) that are not copied.
		/// </summary>
		public List<string> FileExclusions { get; private set; }

		public List<string> Transforms { get; private set; }
	}

	public sealed class RepositoryCheckoutOptions
	{
		public int PackageRowId { get; set; }
		public ManagedRepositoryType RepositoryType { get; set; }
		public bool Transact { get; set; }
		public string UserName { get; set; }
		public string ProductName { get; set; }
	}

	/// <summary>
	/// The software repository of a catalog: a folder (cssysSoftRepAttributes.RootDirectory)
	/// that holds a copy of each managed package under Packages, Virtual Packages or Other
	/// Setups, in a folder named by the package row id, as ASCMPackage.GetPackagePath reads it.
	/// A checkout copies a package's folder to a local folder and records it in
	/// cstblSoftRepCheckOut. Results are 0 (GetSoftRepSuccess) or 1.
	/// </summary>
	public sealed class SoftwareRepositoryWrapper : IDisposable
	{
		private const int Success = 0;
		private const int Failure = 1;
		private static readonly string[] AreaFolders = { "Packages", "Virtual Packages", "Other Setups" };

		private readonly SqlConnection _connection;

		/// <summary>
		/// adoConnectionString is a catalog connection string; its Provider and XpoProvider keys
		/// are dropped.
		/// </summary>
		public SoftwareRepositoryWrapper(string adoConnectionString)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = adoConnectionString };
			builder.Remove("Provider");
			builder.Remove("XpoProvider");
			_connection = new SqlConnection(builder.ConnectionString);
			_connection.Open();
		}

		public static int GetSoftRepSuccess()
		{
			return Success;
		}

		public bool IsSoftwareRepositoryEnabled()
		{
			return !string.IsNullOrEmpty(RootDirectory);
		}

		/// <summary>
		/// Copies the package (and its transforms, or its whole folder) into the repository.
		/// </summary>
		public int Add(RepositoryImportOptions options)
		{
			try
			{
				string target = Path.Combine(RootDirectory, AreaFolder(options.RepositoryType), options.PackageRowId.ToString());
				Directory.CreateDirectory(target);

				Func<string, bool> excluded = file => options.FileExclusions.Contains(Path.GetFileNameWithoutExtension(file), StringComparer.OrdinalIgnoreCase);
				if (options.FullDirectoryCopy)
				{
					CopyDirectory(Path.GetDirectoryName(options.FilePath), target, excluded);
				}
				else
				{
					foreach (string file in new[] { options.FilePath }.Concat(options.Transforms).Where(f => !excluded(f)))
					{
						File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
					}
				}

				return Success;
			}
			catch (Exception ex)
			{
				logger.Error(string.Format("Could not add package {0} to the software repository", options.PackageRowId), ex);
				return Failure;
			}
		}

		public bool IsCheckedOut(int packageRowId)
		{
			using (var command = Command("SELECT COUNT(*) FROM cstblSoftRepCheckOut WHERE PkgRowID_ = @id", "@id", packageRowId))
			{
				return Convert.ToInt32(command.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// Copies the package's repository folder to a local folder under the temp location and
		/// records the checkout.
		/// </summary>
		public int CheckOut(RepositoryCheckoutOptions options)
		{
			try
			{
				string source = AreaFolders.Select(area => Path.Combine(RootDirectory, area, options.PackageRowId.ToString())).FirstOrDefault(Directory.Exists);
				if (source == null)
				{
					logger.ErrorFormat("Package {0} is not in the software repository", options.PackageRowId);
					return Failure;
				}

				string local = Path.Combine(RegistryHelper.GetTempLocation(), "Checkout", options.PackageRowId.ToString());
				CopyDirectory(source, local, file => false);

				using (var command = Command("INSERT INTO cstblSoftRepCheckOut (PkgRowID_, LocalDirectory, UserName, CheckOutTime, MachineName) VALUES (@id, @local, @user, @time, @machine)",
					"@id", options.PackageRowId, "@local", local, "@user", options.UserName ?? Environment.UserName, "@time", DateTime.Now, "@machine", Environment.MachineName))
				{
					command.ExecuteNonQuery();
				}

				return Success;
			}
			catch (Exception ex)
			{
				logger.Error(string.Format("Could not check out package {0}", options.PackageRowId), ex);
				return Failure;
			}
		}

		/// <summary>
		/// Ends the package's checkout. With checkIn the local copy is first copied back into the
		/// repository; with removeLocalCopy the local folder is deleted.
		/// </summary>
		public int UndoCheckOut(int packageRowId, bool removeLocalCopy, bool checkIn)
		{
			var localFolders = new List<string>();
			using (var command = Command("SELECT LocalDirectory FROM cstblSoftRepCheckOut WHERE PkgRowID_ = @id", "@id", packageRowId))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					localFolders.Add(reader.IsDBNull(0) ? null : reader.GetString(0));
				}
			}

			foreach (string local in localFolders.Where(l => !string.IsNullOrEmpty(l) && Directory.Exists(l)))
			{
				if (checkIn)
				{
					string target = AreaFolders.Select(area => Path.Combine(RootDirectory, area, packageRowId.ToString())).FirstOrDefault(Directory.Exists);
					if (target != null)
					{
						CopyDirectory(local, target, file => false);
					}
				}

				if (removeLocalCopy)
				{
					Directory.Delete(local, true);
				}
			}

			using (var command = Command("DELETE FROM cstblSoftRepCheckOut WHERE PkgRowID_ = @id", "@id", packageRowId))
			{
				command.ExecuteNonQuery();
			}

			return Success;
		}

		public void Dispose()
		{
			_connection.Dispose();
		}

		private string RootDirectory
		{
			get
			{
				using (var command = Command("SELECT TOP 1 RootDirectory FROM cssysSoftRepAttributes"))
				{
					object root = command.ExecuteScalar();
					return root == null || root == DBNull.Value ? null : root.ToString();
				}
			}
		}

		private static string AreaFolder(ManagedRepositoryType type)
		{
			switch (type)
			{
				case ManagedRepositoryType.Msi:
					return "Packages";
				case ManagedRepositoryType.WindowsAppV:
					return "Virtual Packages";
				default:
					return "Other Setups";
			}
		}

		private SqlCommand Command(string sql, params object[] namesAndValues)
		{
			var command = new SqlCommand(sql, _connection);
			for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
			{
				command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1] ?? DBNull.Value);
			}
			return command;
		}

		private static void CopyDirectory(string source, string target, Func<string, bool> excluded)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source).Where(f => !excluded(f)))
			{
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyDirectory(folder, Path.Combine(target, Path.GetFileName(folder)), excluded);
			}
		}
	}
}
