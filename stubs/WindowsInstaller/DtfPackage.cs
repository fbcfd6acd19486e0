// Stand-in for WiX DTF Microsoft.Deployment.WindowsInstaller.Package (InstallPackage, its Property table
// accessor and Message event), on top of the Database stand-in in Dtf.cs (libmsi).
using System;

namespace Microsoft.Deployment.WindowsInstaller.Package
{
	public delegate void InstallPackageMessageHandler(string format, params object[] args);

	/// <summary>An installation package (.msi) opened as a database.</summary>
	public class InstallPackage : Database
	{
		public InstallPackage(string packagePath, DatabaseOpenMode openMode)
			: base(packagePath, openMode)
		{
			Property = new InstallPackageProperties(this);
		}

		/// <summary>Progress messages of package operations; none of the operations this stand-in offers reports any.</summary>
		public event InstallPackageMessageHandler Message;

		public InstallPackageProperties Property { get; private set; }
	}

	/// <summary>The package's Property table by name.</summary>
	public class InstallPackageProperties
	{
		private readonly InstallPackage package;

		internal InstallPackageProperties(InstallPackage package)
		{
			this.package = package;
		}

		/// <summary>The value, or null when the property is not in the table. Setting null removes the row.</summary>
		public string this[string property]
		{
			get
			{
				return package.PropertyValue(property);
			}
			set
			{
				if (value == null)
					package.Execute("DELETE FROM `Property` WHERE `Property` = ?", property);
				else if (package.PropertyValue(property) != null)
					package.Execute("UPDATE `Property` SET `Value` = ? WHERE `Property` = ?", value, property);
				else
					package.Execute("INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", property, value);
			}
		}
	}
}
