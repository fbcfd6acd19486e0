/*
 * Represents one persisted package record whose columns are almost all strings, including sizes
 * and an OS bit mask kept as text. Three read-only properties turn that text into display strings.
 * The two size properties parse a decimal integer and pass it to GetFileSizeString, and
 * FormattedOSList parses AppVOS and hands the bits to GetOSList. Null or empty source text yields
 * a fixed fallback rather than an exception, but non-numeric text makes the Convert calls throw.
 * As in the other records, the package link is the plain integer PkgRowID_ and every setter uses
 * SetPropertyValue.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.Collections.Generic;
using AdminStudio.Utilities;
using System.Text;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVPackage
	public class csVpAppVPackage : XPLiteObject
	{
		/// <summary>
		/// Fallback returned by both size properties when the stored size text is null or empty.
		/// </summary>
		const string NOT_AVAILABLE_MESSAGE = "Not Available";

		int fRowID;
		[Key(true)]
		public int RowID
		{
			get
			{
				return fRowID;
			}
			set
			{
				SetPropertyValue("RowID", ref fRowID, value);
			}
		}
		int fPkgRowID_;
		public int PkgRowID_
		{
			get
			{
				return fPkgRowID_;
			}
			set
			{
				SetPropertyValue("PkgRowID_", ref fPkgRowID_, value);
			}
		}
		string fAppVName;
		[Size(255)]
		public string AppVName
		{
			get
			{
				return fAppVName;
			}
			set
			{
				SetPropertyValue("AppVName", ref fAppVName, value);
			}
		}
		string fAppVComments;
		[Size(1024)]
		public string AppVComments
		{
			get
			{
				return fAppVComments;
			}
			set
			{
				SetPropertyValue("AppVComments", ref fAppVComments, value);
			}
		}
		string fAppVServerURLProtocol;
		/// <summary>
		/// Protocol, host, port and path are separate columns; nothing in this class joins them
		/// into one URL.
		/// </summary>
		[Size(15)]
		public string AppVServerURLProtocol
		{
			get
			{
				return fAppVServerURLProtocol;
			}
			set
			{
				SetPropertyValue("AppVServerURLProtocol", ref fAppVServerURLProtocol, value);
			}
		}
		string fAppVServerURLHost;
		[Size(255)]
		public string AppVServerURLHost
		{
			get
			{
				return fAppVServerURLHost;
			}
			set
			{
				SetPropertyValue("AppVServerURLHost", ref fAppVServerURLHost, value);
			}
		}
		string fAppVServerURLPort;
		[Size(15)]
		public string AppVServerURLPort
		{
			get
			{
				return fAppVServerURLPort;
			}
			set
			{
				SetPropertyValue("AppVServerURLPort", ref fAppVServerURLPort, value);
			}
		}
		string fAppVServerURLPath;
		[Size(1024)]
		public string AppVServerURLPath
		{
			get
			{
				return fAppVServerURLPath;
			}
			set
			{
				SetPropertyValue("AppVServerURLPath", ref fAppVServerURLPath, value);
			}
		}
		string fAppVOS;
		/// <summary>
		/// Holds the OS bit mask as decimal text; FormattedOSList parses it with Convert.ToInt32,
		/// so stored values must fit an Int32.
		/// </summary>
		[Size(50)]
		public string AppVOS
		{
			get
			{
				return fAppVOS;
			}
			set
			{
				SetPropertyValue("AppVOS", ref fAppVOS, value);
			}
		}
		string fAppVPackageGuid;
		[Size(255)]
		public string AppVPackageGuid
		{
			get
			{
				return fAppVPackageGuid;
			}
			set
			{
				SetPropertyValue("AppVPackageGuid", ref fAppVPackageGuid, value);
			}
		}
		string fAppVPackageVersion;
		[Size(50)]
		public string AppVPackageVersion
		{
			get
			{
				return fAppVPackageVersion;
			}
			set
			{
				SetPropertyValue("AppVPackageVersion", ref fAppVPackageVersion, value);
			}
		}
		string fAppVVersionGuid;
		[Size(255)]
		public string AppVVersionGuid
		{
			get
			{
				return fAppVVersionGuid;
			}
			set
			{
				SetPropertyValue("AppVVersionGuid", ref fAppVVersionGuid, value);
			}
		}
		string fAppVRootFolderName;
		[Size(255)]
		public string AppVRootFolderName
		{
			get
			{
				return fAppVRootFolderName;
			}
			set
			{
				SetPropertyValue("AppVRootFolderName", ref fAppVRootFolderName, value);
			}
		}
		/// <summary>
		/// Reads AppVTotalFileSize on every call; Convert.ToUInt64 throws on non-numeric, negative
		/// or too-large text and the exception reaches the caller. Example: "2048" becomes "2.00 KB
		/// (2,048 Bytes)", with separators from the current culture.
		/// </summary>
		public string FormattedTotalFileSize
		{
			get
			{
				if (!string.IsNullOrEmpty(AppVTotalFileSize))
					return GetFileSizeString(Convert.ToUInt64(AppVTotalFileSize));
				else
					return NOT_AVAILABLE_MESSAGE;
			}
		}

		/// <summary>
		/// Same conversion as FormattedTotalFileSize, applied to AppVFeatureBlock1Size.
		/// </summary>
		public string FormattedFeatureBlockSize
		{
			get
			{
				if (!string.IsNullOrEmpty(AppVFeatureBlock1Size))
					return GetFileSizeString(Convert.ToUInt64(AppVFeatureBlock1Size));
				else
					return NOT_AVAILABLE_MESSAGE;
			}
		}

		public string FormattedOSList
		{
			get
			{
				// Null or empty text becomes 0, which GetOSList reports with its catch-all text.
				int osFlags = string.IsNullOrEmpty(AppVOS) ? 0 : Convert.ToInt32(AppVOS);
				return GetOSList(osFlags);
			}
		}

		/// <summary>
		/// Picks the unit by binary thresholds. Values under 1024 print bytes only, under 1048576
		/// (1024²) print KB, under 1073741824 (1024³) print MB, and anything larger prints GB, each
		/// with two decimals and the exact byte count. Example: 1536 gives 1536/1024 = 1.50, so
		/// "1.50 KB (1,536 Bytes)".
		/// </summary>
		static string GetFileSizeString(ulong fileSize)
		{
			if (fileSize < 1024)
				return string.Format("{0:N0} Bytes", fileSize);
			else if (fileSize < 1048576)
				return string.Format("{0:F2} KB ({1:N0} Bytes)", (double)fileSize / 1024, fileSize);
			else if (fileSize < 1073741824)
				return string.Format("{0:F2} MB ({1:N0} Bytes)", (double)fileSize / 1048576, fileSize);
			else
				return string.Format("{0:F2} GB ({1:N0} Bytes)", (double)fileSize / 1073741824, fileSize);
		}

		public static string GetOSList(int osFlags)
		{
			// Sixteen names whose position is the bit number: index 0 is bit 0x1 and index 15 is
			// bit 0x8000. Reordering or inserting names changes which bit means which system, and
			// bits above 15 are never tested.
			string strOSNames = "WinXP x86,WinXP x64,Win2003 Server x86,Win2003 TS x86,Win2003 TS x64," +
				"Win2008 Server x86,Win2008 TS x86,Win2008 TS x64,WinVista x86,WinVista x64,Win7 x86,Win7 x64" + 
				",Win2008R2 TS x64,Win8 x86,Win8 x64,Win8 RDS x64";

			string[] osList = strOSNames.Split(',');

			StringBuilder sb = new StringBuilder();
			// Example: osFlags 5 has bits 0 and 2 set, giving "WinXP x86,Win2003 Server x86".
			for (int i = 0; i < osList.Length; i++)
				if ((osFlags & (1 << i)) != 0)
					sb.Append(osList[i] + ",");

			// When no tested bit is set, including osFlags 0, the catch-all text is returned
			// instead of an empty string.
			if (sb.Length == 0)
				return "All App-V Supported Operating Systems";
			else
			{
				// Drops the comma appended after the last name.
				sb.Remove(sb.Length - 1, 1);
				return sb.ToString().TrimEnd(',');
			}
		}

		/// <summary>
		/// Kept as text up to 50 characters; FormattedTotalFileSize parses it as an unsigned 64-bit
		/// integer.
		/// </summary>
		string fAppVTotalFileSize;
		[Size(50)]
		public string AppVTotalFileSize
		{
			get
			{
				return fAppVTotalFileSize;
			}
			set
			{
				SetPropertyValue("AppVTotalFileSize", ref fAppVTotalFileSize, value);
			}
		}
		string fAppVFeatureBlock1Size;
		[Size(50)]
		public string AppVFeatureBlock1Size
		{
			get
			{
				return fAppVFeatureBlock1Size;
			}
			set
			{
				SetPropertyValue("AppVFeatureBlock1Size", ref fAppVFeatureBlock1Size, value);
			}
		}
		string fAppVNoCompression;
		[Size(15)]
		public string AppVNoCompression
		{
			get
			{
				return fAppVNoCompression;
			}
			set
			{
				SetPropertyValue("AppVNoCompression", ref fAppVNoCompression, value);
			}
		}
		string fAppVSecdEnforced;
		[Size(15)]
		public string AppVSecdEnforced
		{
			get
			{
				return fAppVSecdEnforced;
			}
			set
			{
				SetPropertyValue("AppVSecdEnforced", ref fAppVSecdEnforced, value);
			}
		}
		string fAppVModifiedTimestamp;
		[Size(50)]
		public string AppVModifiedTimestamp
		{
			get
			{
				return fAppVModifiedTimestamp;
			}
			set
			{
				SetPropertyValue("AppVModifiedTimestamp", ref fAppVModifiedTimestamp, value);
			}
		}
		string fClientVersion;
		[Size(30)]
		public string ClientVersion
		{
			get
			{
				return fClientVersion;
			}
			set
			{
				SetPropertyValue("ClientVersion", ref fClientVersion, value);
			}
		}

		/// <summary>
		/// Typed as the AppVPackageType enum; XPO stores the enum's underlying value in the column.
		/// </summary>
		AppVPackageType fPackageType;
		public AppVPackageType PackageType
		{
			get
			{
				return fPackageType;
			}
			set
			{
				SetPropertyValue("PackageType", ref fPackageType, value);
			}
		}

		public csVpAppVPackage(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVPackage() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
