using System;
using System.Collections.Generic;
using System.Linq;

using AdminStudio.SCCM.Model;

namespace AdminStudio.SCCM.Integrator
{
	/// <summary>
	/// One program of a package in the package/program form: the install and uninstall command
	/// lines of one deployment type's installer.
	/// </summary>
	public sealed class ASSCCMSubSoftwareProgram
	{
		public string CmdLine { get; set; }
		public string UninstallCmdLine { get; set; }
	}

	/// <summary>
	/// A package seen in the package/program form: the property values of its application
	/// (Properties), one program per deployment type (Programs), and the command lines its
	/// import data set for it (the package data keys InstallCommandLine and
	/// UninstallCommandLine), which override the programs' own.
	/// </summary>
	public sealed class ASSCCMPackageInfo
	{
		public const string INSTALL_COMMANDLINE = "InstallCommandLine";
		public const string UNINSTALL_COMMANDLINE = "UninstallCommandLine";

		public List<ASCMPropertyValue> Properties { get; private set; }
		public List<ASSCCMSubSoftwareProgram> Programs { get; private set; }
		public string CommandLineOverride { get; private set; }
		public string UninstallCommandLineOverride { get; private set; }

		internal ASSCCMPackageInfo(ASCMPackage package)
		{
			ASCMApplication application = package.ParentApplications.FirstOrDefault();
			Properties = application == null
				? new List<ASCMPropertyValue>()
				: application.Properties.Where(p => p.Application != null && p.Application.Oid == application.Oid).ToList();

			Programs = package.ASCMDeploymentTypes
				.Where(deploymentType => deploymentType.Installer != null)
				.Select(deploymentType => new ASSCCMSubSoftwareProgram
				{
					CmdLine = deploymentType.Installer.GetInstallerProperty(INSTALL_COMMANDLINE),
					UninstallCmdLine = deploymentType.Installer.GetInstallerProperty(UNINSTALL_COMMANDLINE)
				}).ToList();

			CommandLineOverride = PackageDataValue(package, INSTALL_COMMANDLINE);
			UninstallCommandLineOverride = PackageDataValue(package, UNINSTALL_COMMANDLINE);
		}

		private static string PackageDataValue(ASCMPackage package, string key)
		{
			ASCMPackageData data = package.ASCMPackageDatas.FirstOrDefault(d => string.Equals(d.EntityKey, key, StringComparison.OrdinalIgnoreCase));
			return data != null ? data.EntityValue : null;
		}
	}

	public static class ASSCCMPackageInfoExtensions
	{
		public static ASSCCMPackageInfo GetSCCMPackageInformation(this ASCMPackage package)
		{
			return new ASSCCMPackageInfo(package);
		}
	}
}
