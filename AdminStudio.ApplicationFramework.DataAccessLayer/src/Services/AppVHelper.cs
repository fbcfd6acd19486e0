using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using DevExpress.Xpo;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.DeploymentTypeHelpers
{
	/// <summary>
	/// Upgrades App-V 4.x packages of the catalog to App-V 5 with the App-V sequencer's
	/// PowerShell cmdlet ConvertFrom-AppvLegacyPackage (module AppvPkgConverter), which needs
	/// PowerShell 3 or later. The converted package is written beside the original, in a
	/// folder named AppV5, and the catalog's package row is pointed at it (the catalog data
	/// layer's UpgradeAppV4ToAppV5 commits that only when the conversion succeeded).
	/// ErrorString collects what was done and what went wrong.
	/// </summary>
	public sealed class AppVHelper
	{
		private string _powerShell;

		public string ErrorString { get; private set; } = string.Empty;

		public bool IsPowerShell3Installed()
		{
			_powerShell = new[] { "pwsh", "powershell" }
				.Select(FindOnPath).FirstOrDefault(path => path != null);
			if (_powerShell == null)
			{
				AddError("PowerShell 3.0 or later is not installed.");
				return false;
			}
			return true;
		}

		public bool IsAppV5Installed()
		{
			if (_powerShell == null && !IsPowerShell3Installed())
			{
				return false;
			}

			if (RunPowerShell("if (Get-Module -ListAvailable -Name AppvPkgConverter) { exit 0 } else { exit 1 }", out _) != 0)
			{
				AddError("The App-V 5 sequencer (PowerShell module AppvPkgConverter) is not installed.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts the App-V 4.x package the upgrade information names and records the
		/// converted package in its row: its file, and the upgrade comments when given.
		/// </summary>
		public bool UpgradeAppV4xTo5AndReImport(AppVUpgradeInformation upgradeInformation, UnitOfWork uow)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(upgradeInformation.PackageId);
			if (package == null)
			{
				AddError(string.Format("Package {0} is not in the catalog.", upgradeInformation.PackageId));
				return false;
			}

			string converted = Convert(package);
			if (converted == null)
			{
				return false;
			}
			package.FileName = converted;
			package.OriginalMsiFileName = Path.GetFileName(converted);
			if (!string.IsNullOrEmpty(upgradeInformation.Comments))
			{
				package.Comments = upgradeInformation.Comments;
			}
			package.Save();
			AddError(string.Format("{0}: upgraded to {1}.", package.DisplayedProductName, converted));
			return true;
		}

		/// <summary>
		/// Upgrades every App-V 4.x package under the group through the catalog data layer.
		/// </summary>
		public void BulkUpgradeAppV4xTo5AndReimport(int groupId, string comments, string connectionString)
		{
			var dataLayer = new AdminStudio.ApplicationFramework.DataAccessLayer.CatalogDataLayer(new FNConnectionInfo(connectionString));
			var packages = dataLayer.GetPackageIdsByGroupId(groupId).Where(packageId => dataLayer.GetASCMPackageByID(packageId)?.Flags == PackageType.eptAppV).ToList();
			if (packages.Count == 0)
			{
				AddError(string.Format("Group {0} holds no App-V packages.", groupId));
			}
			foreach (int packageId in packages)
			{
				ErrorString += dataLayer.UpgradeAppV4ToAppV5(new AppVUpgradeInformation { PackageId = packageId, Comments = comments }).Item2;
			}
		}

		/// <summary>
		/// The converted package's file, or null when the conversion failed.
		/// </summary>
		private string Convert(ASCMPackage package)
		{
			if (!IsAppV5Installed())
			{
				return null;
			}

			string source = package.GetPackagePath();
			if (string.IsNullOrEmpty(source) || !File.Exists(source))
			{
				AddError(string.Format("{0}: the package file is not reachable.", package.DisplayedProductName));
				return null;
			}

			string sourceFolder = Path.GetDirectoryName(source);
			string destination = Path.Combine(sourceFolder, "AppV5");
			Directory.CreateDirectory(destination);
			string errors;
			int exitCode = RunPowerShell(string.Format(
				"Import-Module AppvPkgConverter; try {{ ConvertFrom-AppvLegacyPackage -SourcePath '{0}' -DestinationPath '{1}' -ErrorAction Stop | Out-Null }} catch {{ [Console]::Error.WriteLine($_.Exception.Message); exit 1 }}",
				sourceFolder.Replace("'", "''"), destination.Replace("'", "''")), out errors);
			string converted = Directory.GetFiles(destination, "*.appv").FirstOrDefault();
			if (exitCode != 0 || converted == null)
			{
				AddError(string.Format("{0}: the conversion failed (exit code {1}). {2}", package.DisplayedProductName, exitCode, errors.Trim()));
				return null;
			}
			return converted;
		}

		private int RunPowerShell(string command, out string errors)
		{
			var start = new ProcessStartInfo(_powerShell, "-NoProfile -NonInteractive -Command \"" + command.Replace("\"", "\\\"") + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true
			};

			using (Process process = Process.Start(start))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				errors = process.StandardError.ReadToEnd();
				output.Wait();
				process.WaitForExit();
				if (!string.IsNullOrWhiteSpace(errors))
				{
					logger.Debug(errors);
				}
				return process.ExitCode;
			}
		}

		private void AddError(string message)
		{
			logger.Info(message);
			ErrorString += message + Environment.NewLine;
		}

		private static string FindOnPath(string program)
		{
			foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
			{
				foreach (string candidate in new[] { program, program + ".exe" })
				{
					string path = Path.Combine(folder, candidate);
					if (File.Exists(path))
					{
						return path;
					}
				}
			}
			return null;
		}
	}
}
