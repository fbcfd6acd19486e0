namespace AdminStudio.SCCM.Model
{
	using System;
	using DevExpress.Xpo;
	using System.Linq;
	using AdminStudio.Utilities;
	using System.Drawing;
	using System.IO;

	/// <summary>
	/// Represents extended columns of cstblSupportedPackageType
	/// </summary>
	public class ASCMSupportedPackageTypes : XPObject
	{
		/// <summary>
		/// The parameterless constructor binds to the shared default session; use the session
		/// overload inside a unit of work.
		/// </summary>
		public ASCMSupportedPackageTypes() : base(Session.DefaultSession) { }

		public ASCMSupportedPackageTypes(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}


		#region Plugin Supported Package Type

		private string fPluginType;
		[Size(15)]
		public string PluginType
		{
			get { return fPluginType; }
			set { SetPropertyValue<string>(nameof(PluginType), ref fPluginType, value); }
		}

		/// <summary>
		/// Returns true if user select a SupportedPackageType file extension which is MSI.
		/// </summary>
		/// <returns>true if file extension is MSI else false.</returns>
		public bool SupportsSoftwareTag()
		{
			return IsFileType("msi");
		}

		/// <summary>
		/// Returns true if user selects a package type whose file extension is HTML.
		/// </summary>
		/// <returns>true if file extension is HTML else false.</returns>
		public bool IsWebApplication()
		{
			return IsFileType("html");
		}

		/// <summary>
		/// Returns true if this supported package type is file type of specified extension.
		/// The stored file extension may hold multiple extensions, delimited with a comma(,).
		/// </summary>
		/// <param name="fileExtension">file extension string to match.</param>
		/// <returns>true if fileExtension matches to this supported package type file extension else false.</returns>
		public bool IsFileType(string fileExtension)
		{
			// split the stored extensions on a comma and iterate through
			return FileExtension.Split(',')
					.Any(x => x.Equals(fileExtension, StringComparison.OrdinalIgnoreCase));
		}

		[NonPersistent]
		public PluginChangeType ChangeType { get; set; }

		/// <summary>
		/// Decodes the stored Icon bytes as an .ico stream each time it is read. Any failure,
		/// including a null or malformed Icon, yields null rather than an exception.
		/// </summary>
		public Image Image
		{
			get
			{
				try
				{
					// The bitmap is copied out before the icon is disposed, so the returned image
					// outlives the using block.
					using (Icon icon = new Icon(new MemoryStream(this.Icon)))
					{
						return icon.ToBitmap();
					}
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public bool IsPackageType(PackageType ePkgType)
		{
			switch (ePkgType)
			{
				// Most cases compare the whole stored extension, so a comma list such as "msi,mst"
				// fails here even though IsFileType("msi") would match it.
				case PackageType.eptMSI: return string.Equals(this.FileExtension, "msi", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptOSC: return string.Equals(this.FileExtension, "osc", StringComparison.OrdinalIgnoreCase);
				// InstallAware and ThinApp both match "exe"; only ToPackageType tells them apart
				// by plugin name.
				case PackageType.eptEXE: return string.Equals(this.FileExtension, "exe", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptPS1: return string.Equals(this.FileExtension, "ps1", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptNCP: return string.Equals(this.FileExtension, "ncp", StringComparison.OrdinalIgnoreCase);

				// Web applications accept either "htm" or "html" inside a comma list, whereas
				// ToPackageType checks only "html".
				case PackageType.eptWebApp: return IsFileType("htm") || IsFileType("html");

				// Both AppX kinds map to "appx", so this cannot tell a bundle from a single
				// package.
				case PackageType.eptAppx:
				case PackageType.eptAppxC:
					return string.Equals(this.FileExtension, "appx", StringComparison.OrdinalIgnoreCase);

				case PackageType.eptIOS: return string.Equals(this.FileExtension, "ipa", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptAppV: return IsFileType("sft") || IsFileType("appv"); ;
				case PackageType.eptCitrix: return string.Equals(this.FileExtension, "profile", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptThinApp: return string.Equals(this.FileExtension, "exe", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptAPK: return string.Equals(this.FileExtension, "apk", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptAPKDL: return string.Equals(this.FileExtension, "apkdl", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptIOSDL: return string.Equals(this.FileExtension, "ipadl", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptAPPXDL: return string.Equals(this.FileExtension, "appxdl", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptXAPDL: return string.Equals(this.FileExtension, "xapdl", StringComparison.OrdinalIgnoreCase);

				case PackageType.eptWebDeploy: return string.Equals(this.FileExtension, "zip", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptPKG: return string.Equals(this.FileExtension, "pkg", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptDMG: return string.Equals(this.FileExtension, "dmg", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptAppDL: return string.Equals(this.FileExtension, "appdl", StringComparison.OrdinalIgnoreCase);
				case PackageType.eptMSIX: return string.Equals(this.FileExtension, "msix", StringComparison.OrdinalIgnoreCase);

				default: return false;
			}
		}

		/// <summary>
		/// Returns the PackageType matching the file extension of this supported package type.
		/// </summary>
		/// <returns>PackageType based on file extension, or PackageType.eptUnknown.</returns>
		public PackageType ToPackageType()
		{
			// Checks run in a fixed order and the first match wins, so a list such as "msi,exe"
			// always yields Windows. Reordering changes results for multi-extension rows.
			if (IsFileType("msi"))
				return PackageType.eptMSI;

			// "osd" maps to AppV here but is not accepted by IsPackageType(AppV).
			if (IsFileType("sft") || IsFileType("appv") || IsFileType("osd"))
				return PackageType.eptAppV;

			if (IsFileType("profile"))
				return PackageType.eptCitrix;

			if (IsFileType("exe"))
			{
				// An "exe" type is ThinApp only when the plugin name contains "ThinApp" in any
				// case; every other exe plugin falls to InstallAware. PluginName must be non-null
				// for exe types.
				if (PluginName.IndexOf("ThinApp", StringComparison.OrdinalIgnoreCase) != -1)
					return PackageType.eptThinApp;

				return PackageType.eptEXE;
			}

			if (IsFileType("appx"))
				return PackageType.eptAppx;

			if (IsFileType("ipa"))
				return PackageType.eptIOS;

			// Firmware, Windows Update and profile types are reachable here but have no case in
			// IsPackageType, which returns false for them.
			if (IsFileType("ipsw"))
				return PackageType.eptIPSW;

			if (IsFileType("html"))
				return PackageType.eptWebApp;

			if (IsFileType("osc"))
				return PackageType.eptOSC;

			if (IsFileType("ncp"))
				return PackageType.eptNCP;

			if (IsFileType("apk"))
				return PackageType.eptAPK;

			if (IsFileType("apkdl"))
				return PackageType.eptAPKDL;

			if (IsFileType("ipadl"))
				return PackageType.eptIOSDL;

			if (IsFileType("appxdl"))
				return PackageType.eptAPPXDL;

			if (IsFileType("xapdl"))
				return PackageType.eptXAPDL;

			if (IsFileType("msu"))
				return PackageType.eptMSU;

			if (IsFileType("mobileconfig") || IsFileType("plist"))
				return PackageType.eptEnterprisePolicy;

			if (IsFileType("zip"))
				return PackageType.eptWebDeploy;

			if (IsFileType("pkg"))
				return PackageType.eptPKG;

			if (IsFileType("dmg"))
				return PackageType.eptDMG;

			if (IsFileType("appdl"))
				return PackageType.eptAppDL;

			if (IsFileType("ps1"))
				return PackageType.eptPS1;

			if (IsFileType("msix"))
				return PackageType.eptMSIX;

			return PackageType.eptUnknown;
		}

		#endregion


		#region Olderplugin version which is required to support backward compatibility

		[NonPersistent]
		public string OlderPluginVersion { get; set; }

		/// <summary>
		/// Returns int equivalent to typecasted ASCMSupportedPackageType.
		/// Example: (int)ascmSuportedPackageType;
		/// </summary>
		/// <param name="packageType"></param>
		/// <returns>Returns int equivalent to packageType for packageType which is parameter</returns>
		public static explicit operator int(ASCMSupportedPackageTypes packageType)
		{
			// Same mapping as ToPackageType, so the integer depends on the enum's numeric values.
			// A null operand throws.
			return (int)packageType.ToPackageType();
		}

		/// <summary>
		/// Return PackageType equivalent to packageType which is parameter
		/// (PackageType)ascmSuportedPackageType
		/// </summary>
		/// <param name="packageType"></param>
		/// <returns>Returns PackageType based on file extension</returns>
		public static explicit operator PackageType(ASCMSupportedPackageTypes packageType)
		{
			return packageType.ToPackageType();
		}

		/// <summary>
		/// Comma-delimited and compared ignoring case, e.g. "sft,appv". IsFileType throws if this
		/// is null.
		/// </summary>
		public string FileExtension
		{
			get { return fFileExtension; }
			set { SetPropertyValue<string>(nameof(FileExtension), ref fFileExtension, value); }
		}
		private string fFileExtension;

		[Indexed(Name = "PluginID_IX")]
		public Guid PluginID
		{
			get { return fPluginID; }
			set { SetPropertyValue<Guid>(nameof(PluginID), ref fPluginID, value); }
		}
		private System.Guid fPluginID;

		[Size(255)]
		public string PluginName
		{
			get { return fPluginName; }
			set { SetPropertyValue<string>(nameof(PluginName), ref fPluginName, value); }
		}
		private string fPluginName;

		[Size(255)]
		public string PackageTypeDescription
		{
			get { return fPackageTypeDescription; }
			set { SetPropertyValue<string>(nameof(PackageTypeDescription), ref fPackageTypeDescription, value); }
		}
		private string fPackageTypeDescription;

		[Size(SizeAttribute.Unlimited)]
		public byte[] Icon
		{
			get { return fIcon; }
			set { SetPropertyValue<byte[]>(nameof(Icon), ref fIcon, value); }
		}
		private byte[] fIcon;

		/// <summary>
		/// Column holds at most 7 characters.
		/// </summary>
		[Size(7)]
		public string PluginVersion
		{
			get { return fPluginVersion; }
			set { SetPropertyValue<string>(nameof(PluginVersion), ref fPluginVersion, value); }
		}
		private string fPluginVersion;

		[Association("ASCMPackageReferencesASCMSupportedPackageTypes")]
		public XPCollection<ASCMPackage> ASCMPackages
		{
			get { return GetCollection<ASCMPackage>(nameof(ASCMPackages)); }
		}

		/// <summary>
		/// Represents "ASPluginPropertiesReferencesASCMSupportedPackageTypes" association mapping
		/// </summary>
		[Association("ASPluginPropertiesReferencesASCMSupportedPackageTypes")]
		public XPCollection<ASPluginProperties> ASPluginPropertiesCollection
		{
			get { return GetCollection<ASPluginProperties>(nameof(ASPluginPropertiesCollection)); }
		}

		[Association("ASPluginUpgradeRequestReferencesASCMSupportedPackageTypes")]
		public XPCollection<ASPluginUpgradeRequest> ASPluginUpgradeRequests
		{
			get { return GetCollection<ASPluginUpgradeRequest>(nameof(ASPluginUpgradeRequests)); }
		}

		#endregion
	}
}
