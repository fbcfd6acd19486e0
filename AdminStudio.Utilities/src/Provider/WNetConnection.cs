using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AdminStudio.Utilities.Provider
{
	/// <summary>Connects to a file share with given credentials (Windows networking, mpr.dll).</summary>
	public static class WNetConnection
	{
		public const int RESOURCETYPE_DISK = 1;
		const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

		[StructLayout(LayoutKind.Sequential)]
		public class NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		[DllImport("mpr.dll")]
		static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		/// <summary>Why the last <see cref="ConnectToShare"/> failed; empty after a success.</summary>
		public static string ConnectionResultMessage { get; private set; } = string.Empty;

		/// <summary>
		/// Connects to the share root of a UNC path. A path that is not UNC needs no connection.
		/// </summary>
		public static bool ConnectToShare(string path, string userName, string password)
		{
			ConnectionResultMessage = string.Empty;
			try
			{
				if (!new Uri(path).IsUnc)
					return true;
				var netResource = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = new DirectoryInfo(path).Root.ToString() };
				int result = WNetAddConnection2(netResource, password, userName, 0);
				if (result == 0 || result == ERROR_SESSION_CREDENTIAL_CONFLICT)
					return true;
				ConnectionResultMessage = new System.ComponentModel.Win32Exception(result).Message;
			}
			catch (Exception ex)
			{
				ConnectionResultMessage = ex.Message;
			}
			return false;
		}
	}
}
