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
	/// folder named AppV5, for an import to pick up. ErrorString collects what went wrong.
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

			if (RunPowerShell("if (Get-Module -ListAvailable -Name AppvPkgConverter) { exit 0 } else { exit 1 }") != 0)
			{
				AddError("The App-V 5 sequencer (PowerShell module AppvPkgConverter) is not installed.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts the App-V 4.x package the upgrade information names.
		/// </summary>
		public bool UpgradeAppV4xTo5AndReImport(AppVUpgradeInformation upgradeInformation, UnitOfWork uow)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(upgradeInformation.PackageId);
			if (package == null)
			{
				AddError(string.Format("Package {0} is not in the catalog.", upgradeInformation.PackageId));
				return false;
			}
			return Convert(package);
		}

		/// <summary>
		/// Converts every App-V 4.x package under the group.
		/// </summary>
		public void BulkUpgradeAppV4xTo5AndReimport(int groupId, string comments, string connectionString)
		{
			using (var service = new DatabaseService(connectionString))
			{
				service.Execute(uow =>
				{
					foreach (int packageId in AdminStudio.SCCM.Service.ASCMApplicationService.GetChildRows(groupId, uow))
					{
						ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageId);
						if (package != null && package.Flags == PackageType.eptAppV && Convert(package))
						{
							AddError(string.Format("{0}: converted. {1}", package.DisplayedProductName, comments));
						}
					}
					return true;
				});
			}
		}

		private bool Convert(ASCMPackage package)
		{
			if (!IsAppV5Installed())
			{
				return false;
			}

			string source = package.GetPackagePath();
			if (string.IsNullOrEmpty(source) || !File.Exists(source))
			{
				AddError(string.Format("{0}: the package file is not reachable.", package.DisplayedProductName));
				return false;
			}

			string sourceFolder = Path.GetDirectoryName(source);
			string destination = Path.Combine(sourceFolder, "AppV5");
			Directory.CreateDirectory(destination);
			int exitCode = RunPowerShell(string.Format(
				"Import-Module AppvPkgConverter; ConvertFrom-AppvLegacyPackage -SourcePath '{0}' -DestinationPath '{1}' -ErrorAction Stop | Out-Null",
				sourceFolder.Replace("'", "''"), destination.Replace("'", "''")));
			if (exitCode != 0)
			{
				AddError(string.Format("{0}: the conversion failed (exit code {1}).", package.DisplayedProductName, exitCode));
				return false;
			}

			AddError(string.Format("{0}: converted to {1}; import the converted package to add it to the catalog.", package.DisplayedProductName, destination));
			return true;
		}

		private int RunPowerShell(string command)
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
				string errors = process.StandardError.ReadToEnd();
				process.StandardOutput.ReadToEnd();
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
