/*
 * Gathers shared utility types. ServerConnectionInfo is a property-grid-editable record of a
 * distribution server's connection settings; it validates its own fields and hands itself to the
 * catalog helper to delete and the options provider to save, with its DeploymentType held as a
 * SupportedPluginLite. Two icon paths, IconExtractor.ExtractFromFile and
 * PackageTypeExtensions.ExtractIcon, turn image, executable or associated-file icons into .ico
 * bytes. Each tries a direct load first, then the ASUtility icon loader, then the shell-associated
 * icon. The remaining types are independent helpers: JSON, LINQ set operations, MD5 hex digests,
 * argument guards, PackageType classification and backslash-based path string helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Management;
using Microsoft.Win32;
using System.Net;
using System.Runtime.InteropServices;

using AdminStudio.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminStudio.Utilities
{
    #region Server Connection Info

    /// <summary>
    /// Editable connection record. Category and DisplayName drive grouping and labels in a property
    /// grid, and Browsable(false) hides bookkeeping properties. Validation reads the public
    /// properties, and persistence goes through the two helpers built from the connection string.
    /// </summary>
    [Serializable()]
    public class ServerConnectionInfo : IServerConnectionInfo
    {
    	/// <summary>
    	/// Each helper is built once in the constructor from the same connection string:
    	/// _catalogHelper is used only by Delete, and _provider only by Save.
    	/// </summary>
    	private readonly Provider.Catalog.CatalogHelper _catalogHelper;  
    	private readonly string _connectionString;
    	private readonly Provider.OptionsProvider _provider;
    	/// <summary>
    	/// Both authentication settings start as Windows Authentication (value 0). These are fresh
    	/// instances rather than entries of _shareAuthenticationTypes, so identity comparisons
    	/// against the list fail until a SetXxxFromInt call replaces them.
    	/// </summary>
    	public ServerConnectionInfo(string connectionString)
    	{
    		DeploymentType = new SupportedPluginLite();
    		Object = DistributionPoint;
    		_connectionString = connectionString;
    		_catalogHelper = new AdminStudio.Utilities.Provider.Catalog.CatalogHelper(_connectionString);
    		_provider = new Provider.OptionsProvider(_connectionString);
    		ShareServerAuthentication = new AuthenticationTypes(STR_WindowsAuthentication, INT_WindowsAuthentication);
    		ServerAuthentication = new AuthenticationTypes(STR_WindowsAuthentication, INT_WindowsAuthentication);
    	}
    	/// <summary>
    	/// Static list of the selectable authentication types, keyed by INT_WindowsAuthentication
    	/// (0) and INT_ServerAuthentication (1). It is shared by every instance and used both as
    	/// the choice list and as the lookup table for the SetXxxFromInt methods.
    	/// </summary>
    	private static readonly List<AuthenticationTypes> _shareAuthenticationTypes = new List<AuthenticationTypes>
    	{
    		new AuthenticationTypes(STR_WindowsAuthentication, INT_WindowsAuthentication),
    		new AuthenticationTypes(STR_ServerAuthentication, INT_ServerAuthentication)
    	};
    	/// <summary>
    	/// Returns the static list itself, not a copy, so a caller that modifies it changes the
    	/// choices and lookups for every ServerConnectionInfo.
    	/// </summary>
    	public static List<AuthenticationTypes> ShareAuthenticationTypes
    	{
    		get {
    			return _shareAuthenticationTypes;
    		}
    	}
    	public const int INT_WindowsAuthentication = 0;
    	public const int INT_ServerAuthentication = 1;
    	#region General Properties
    	[Browsable(false)]
    	public bool IsNewRecord { get; set; }
    	public const string STR_General = "Distribution Information";
    	private const string STR_SiteCode = "Site Code";
    	private const string STR_Server = "Server";
    	private const string STR_Name = "Name";
    	public const string STR_DistributionSystemAuthentication = "Distribution System Authentication";
    	public const string STR_Share = "Share Information";
    	public const string STR_WindowsAuthentication = "Windows Authentication";
    	public const string STR_ServerAuthentication = "Server Authentication";
    	public const string STR_DistributionPoint = "Distribution Point";
    	public const string STR_LocationToPublishPackages = "Location to Publish Packages";
    	private const string STR_DeploymentType = "Deployment Type";
    	private const string STR_Username = "Username";
    	private const string STR_Password = "Password";
    	private const string STR_AuthenticationType = "Authentication Type";
    	[Browsable(false)]    
    	public Guid DeploymentData { get; set; }
    	[Browsable(false)]    
    	public bool Optional { get; set; }
    	[Category(ServerConnectionInfo.STR_General)]
    	[DisplayName(ServerConnectionInfo.STR_Name)]    	
    	public string Name { get; set; }
    	[Category(ServerConnectionInfo.STR_General)]
    	[DisplayName(ServerConnectionInfo.STR_DeploymentType)]        	
    	public SupportedPluginLite DeploymentType { get; set; }
    	[Category(ServerConnectionInfo.STR_General)]
    	[DisplayName(ServerConnectionInfo.STR_Server)]    	
    	public string Server { get; set; }
    	[Category(ServerConnectionInfo.STR_DistributionSystemAuthentication)]
    	[DisplayName(ServerConnectionInfo.STR_AuthenticationType)]        	
    	public AuthenticationTypes ServerAuthentication { get; set; }
    	/// <summary>
    	/// Maps a stored integer to its list entry. First throws InvalidOperationException for any
    	/// value other than 0 or 1. The property then refers to the shared static instance.
    	/// </summary>
    	public void SetServerAuthFromInt(int serverAuthType)
    	{
    		ServerAuthentication = _shareAuthenticationTypes.First(s => s.AuthenticationTypeValue == serverAuthType);
    	}
    	[Category(ServerConnectionInfo.STR_DistributionSystemAuthentication)]
    	[DisplayName(ServerConnectionInfo.STR_Username)]    	
    	public string Username { get; set; }
    	[Category(ServerConnectionInfo.STR_DistributionSystemAuthentication)]
    	[DisplayName(ServerConnectionInfo.STR_Password)]    	      
    	public string Password { get; set; }      
    	/// <summary>
    	/// Shown in the grid with the label "Site Code", under the General category.
    	/// </summary>
    	[Category(ServerConnectionInfo.STR_General)]
    	[DisplayName(ServerConnectionInfo.STR_SiteCode)]    	      	
    	public string Object { get; set; }
    	#endregion
    	#region Casper
    	private const string CASPERPLUINID = "D66C6D17-8DD5-4941-9D12-9CED61BA4C9E";
    	private const string SCCMPLUGINID = "EDFBE09C-E305-4ABF-BEEB-77032335ACB7";
    	[Category(ServerConnectionInfo.STR_Share)]
    	[DisplayName(ServerConnectionInfo.STR_DistributionPoint)]        	
    	public string DistributionPoint { get; set; }
    	#endregion
    	[Category(ServerConnectionInfo.STR_Share)]
    	[DisplayName(ServerConnectionInfo.STR_AuthenticationType)]    	
    	public AuthenticationTypes ShareServerAuthentication { get; set; }
    	public void SetShareAuthFromInt(int shareAuthType)
    	{
    		ShareServerAuthentication = _shareAuthenticationTypes.First(s => s.AuthenticationTypeValue == shareAuthType);
    	}
    	[Category(ServerConnectionInfo.STR_Share)]
    	[DisplayName(ServerConnectionInfo.STR_Username)]    	
    	public string ShareUsername { get; set; }
    	[Category(ServerConnectionInfo.STR_Share)]
    	[DisplayName(ServerConnectionInfo.STR_Password)]    	
    	public string SharePassword { get; set; }
    	[Category(ServerConnectionInfo.STR_Share)]
    	[DisplayName(ServerConnectionInfo.STR_LocationToPublishPackages)]            
    	public string ShareDirectory { get; set; }
    	/// <summary>
    	/// Returns Name unchanged, so an unnamed record displays as null or empty.
    	/// </summary>
    	public override string ToString()
    	{
    		return Name;
    	}
    	public void Delete()
    	{
    		_catalogHelper.DeleteServerConnectionInfo(this);
    	}
    	/// <summary>
    	/// Returns false at the first missing requirement. Name, Server, a non-null
    	/// ServerAuthentication and a DeploymentType with a non-empty PluginName are always
    	/// required.
    	/// </summary>
    	public bool Validate(bool supportsSharePath)
    	{
    		if (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(Server) || ServerAuthentication == null 
    			|| DeploymentType == null || String.IsNullOrEmpty(DeploymentType.PluginName)) {
    			return false;
    		}
    		// Because && binds tighter than ||, this rejects a null type outright, or rejects
    		// Server Authentication (compared case-insensitively) when the username or password is
    		// empty. Windows Authentication needs neither credential.
    		if (ServerAuthentication == null || String.Compare(ServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    			&& (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password))) {
    			return false;
    		}
    		// Share checks apply only when the deployment supports a share path. They require
    		// ShareDirectory and apply the same authentication-and-credentials rule to the share
    		// settings.
    		if (supportsSharePath) {
    			if (String.IsNullOrEmpty(ShareDirectory) || ShareServerAuthentication == null 
    				|| String.Compare(ShareServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    				&& (String.IsNullOrEmpty(ShareUsername) || String.IsNullOrEmpty(SharePassword))) {
    				return false;
    			}
    		}
    		return true;
    	}
    	/// <summary>
    	/// Only DistributionPoint is checked, and only when the caller says the deployment uses
    	/// custom data; otherwise the result is always true.
    	/// </summary>
    	public bool ValidateCustomDeploymentCustomData(bool supportsDeploymentCustomData)
    	{
    		if (supportsDeploymentCustomData && String.IsNullOrEmpty(DistributionPoint)) {
    			return false;
    		}
    		return true;
    	}
    	/// <summary>
    	/// Builds a list of field labels, each prefixed with Environment.NewLine, so an empty
    	/// result means nothing is missing. For example, an empty Name and Server with Windows
    	/// Authentication yields NewLine + "Name" + NewLine + "Server". The plugin checks read
    	/// item.DeploymentType, not this instance's, so item and its DeploymentType must be
    	/// non-null.
    	/// </summary>
    	public string GetProblematicFields(bool supportsSharePath, ServerConnectionInfo item)
    	{
    		string message = String.Empty;
    		if (String.IsNullOrEmpty(Name)) {
    			message += Environment.NewLine + STR_Name;
    		}
    		if (String.IsNullOrEmpty(Server)) {
    			message += Environment.NewLine + STR_Server;
    		}
    		// The plugin whose ID equals CASPERPLUINID must have a distribution point. Any other
    		// plugin needs a publish location instead, but only when supportsSharePath is true.
    		if (item.DeploymentType.PluginID == new Guid(CASPERPLUINID) && String.IsNullOrEmpty(DistributionPoint)) {
    			message += Environment.NewLine + STR_DistributionPoint;
    		}
    		if (item.DeploymentType.PluginID != new Guid(CASPERPLUINID) & supportsSharePath && String.IsNullOrEmpty(ShareDirectory)) {
    			message += Environment.NewLine + STR_LocationToPublishPackages;
    		}
    		// A null DeploymentType and an empty plugin name both add the same "Deployment Type"
    		// label, once.
    		if (DeploymentType == null) {
    			message += Environment.NewLine + STR_DeploymentType;
    		}			
    		else if (String.IsNullOrEmpty(DeploymentType.PluginName)) {
    			message += Environment.NewLine + STR_DeploymentType;
    		}
    		// Username and password are reported as separate entries, using the same precedence
    		// rule as Validate: a null type reports both.
    		if (ServerAuthentication == null || String.Compare(ServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    			&& String.IsNullOrEmpty(Username)) {
    			message += Environment.NewLine + "Distribution System Username";
    		}
    		if (ServerAuthentication == null || String.Compare(ServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    			&& String.IsNullOrEmpty(Password)) {
    			message += Environment.NewLine + "Distribution System Password";
    		}
    		if (supportsSharePath) {
    			if (ShareServerAuthentication == null || String.Compare(ShareServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    				&& String.IsNullOrEmpty(ShareUsername)) {
    				message += Environment.NewLine + "Share Username";
    			}
    		}
    		if (supportsSharePath) {
    			if (ShareServerAuthentication == null || String.Compare(ShareServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    				&& String.IsNullOrEmpty(SharePassword)) {
    				message += Environment.NewLine + "Share Password";
    			}
    		}
    		return message;
    	}
    	/// <summary>
    	/// A reduced check covering Server and the distribution-system credentials only. message
    	/// stays null when nothing is wrong, because += on a null string treats it as empty. The
    	/// return value is true exactly when no label was appended.
    	/// </summary>
    	public bool ValidateInfo(out string message)
    	{
    		message = null;
    		// Validate server field value
    		if (String.IsNullOrEmpty(Server)) {
    			message += Environment.NewLine + STR_Server;
    		}
    		// perform distribution system authentication field validations
    		if (ServerAuthentication == null || String.Compare(ServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    			&& String.IsNullOrEmpty(Username)) {
    			message += Environment.NewLine + "Distribution System Username";
    		}
    		if (ServerAuthentication == null || String.Compare(ServerAuthentication.AuthenticationType, STR_ServerAuthentication, true) == 0 
    			&& String.IsNullOrEmpty(Password)) {
    			message += Environment.NewLine + "Distribution System Password";
    		}
    		return String.IsNullOrEmpty(message);
    	}
    	/// <summary>
    	/// DeploymentType must be non-null here, since its PluginID is read after the server
    	/// options are written.
    	/// </summary>
    	public void Save()
    	{
    		_provider.SetServerOptions(this);
    		// set deployment plugin for server info selected
    		_provider.SetServerDeploymentOption(this, DeploymentType.PluginID);
    	}
    }
    #endregion

    /// <summary>
    /// Lightweight descriptor of a deployment plugin: its ID, display name, description and
    /// supported file extensions.
    /// </summary>
    public class SupportedPluginLite
    {
    	public Guid PluginID { get; set; }
    	public string PluginName { get; set; }
    	public string Description { get; set; }
    	public string FileExtensions { get; set; }

    	/// <summary>
    	/// A default instance has PluginID Guid.Empty and a null PluginName, which Validate treats
    	/// as no deployment type chosen.
    	/// </summary>
    	public SupportedPluginLite()
    	{
    		PluginID = Guid.Empty;
    	}

    	public SupportedPluginLite(string name, string description, string extensions, Guid pluginID)
    	{
    		PluginName = name;
    		Description = description;
    		FileExtensions = extensions;
    		PluginID = pluginID;
    	}

    	/// <summary>
    	/// Formatting a null PluginName through string.Format yields an empty string rather than
    	/// null.
    	/// </summary>
    	public override string ToString()
    	{
    		return string.Format("{0}", PluginName);
    	}
    }

	public class SoftwareRepositoryInfo
	{
		public string SoftwareRepositoryLocation { get; set; }
		public string ProxyUserID { get; set; }
		public string ProxyPassword { get; set; }
        public string SchemaVersion { get; set; }

		/// <summary>
		/// A chained assignment sets all four properties to an empty string, so none starts as
		/// null.
		/// </summary>
		public SoftwareRepositoryInfo()
		{
			SoftwareRepositoryLocation = ProxyUserID = ProxyPassword = SchemaVersion = String.Empty;
		}
	}

    /// <summary>
    /// The values match the standard Win32 system error codes of the same names, for comparison
    /// with native API results.
    /// </summary>
    public class ErrorCodes
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INVALID_FUNCTION = 0x1;
        public const int ERROR_FILE_NOT_FOUND = 0x2;
        public const int ERROR_PATH_NOT_FOUND = 0x3;
        public const int ERROR_ACCESS_DENIED = 0x5;
        public const int ERROR_INVALID_HANDLE = 0x6;
        public const int ERROR_BAD_NETPATH = 0x35;
        public const int ERROR_NETNAME_DELETED = 0x40;
        public const int ERROR_BAD_NET_NAME = 0x43;
        public const int ERROR_MORE_DATA = 0xEA;
        public const int ERROR_SESSION_CREDENTIAL_CONFLICT = 0x4C3;
        public const int ERROR_FUNCTION_FAILED = 0x65B;
        public const int ERROR_NOT_CONNECTED = 0x8CA;
    }

    /// <summary>
    /// Plain data record for a watched directory. ToString returns Name so lists display it.
    /// </summary>
    public class SubscribedDirectory
    {
        public int RowID { get; set; }
        public bool IsNewRecord { get; set; }
        public string Name { get; set; }
        public string Directory { get; set; }
        public string GroupPath { get; set; }
        public int GroupRowID_ { get; set; }
        public string WatcherExtensions { get; set; }
        public string ShareUsername { get; set; }
        public string SharePassword { get; set; }
        public bool Status { get; set; }
        public bool IsSubGroupRequired { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// DestroyIcon is imported because Icon.FromHandle does not take ownership of the HICON created
    /// by GetHicon; the handle must be released explicitly.
    /// </summary>
    public static class IconExtractor
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Returns .ico-format bytes or null. Image extensions (.ico, .png, .gif, .jpg,
        /// case-insensitive) take the bitmap path only; a failure there logs and returns null
        /// without trying the later strategies. Other files go to the ASUtility loader, then to the
        /// associated-icon lookup.
        /// </summary>
        public static byte[] ExtractFromFile(string fileName)
	{
		string extension = Path.GetExtension(fileName);
		if (extension.Equals(".ico", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".gif", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase))
		{
			try {
				Bitmap icon = null;
				// Any name starting with "http" is downloaded whole into memory with WebClient;
				// everything else is opened as a local file.
				if (fileName.StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
					using (var webClient = new WebClient()) {
						using (var ms = new MemoryStream(webClient.DownloadData(fileName))) {
							icon = (Bitmap)System.Drawing.Image.FromStream(ms);
						}
					}
				}
				else {
					icon = (Bitmap) Bitmap.FromFile(fileName);
				}
				using (MemoryStream stream = new MemoryStream()) {
					// Converting through an HICON re-encodes any of the image formats as an icon,
					// so callers always receive icon data.
					IntPtr hIcon = icon.GetHicon();
					try {
						Icon newIcon = System.Drawing.Icon.FromHandle(hIcon);
						newIcon.Save(stream);
						return stream.GetBuffer();
					}
					finally {
						// Runs after the icon is saved, or if saving fails, so the native handle
						// is released on both paths.
						DestroyIcon(hIcon);
					}
				}
			}
			catch (Exception) {
				// Errors are logged at debug level only and reported to the caller as a null
				// result.
				AdminStudio.Logger.Logging.logger.Debug(string.Format("Failed to load image '{0}'", fileName));
				return null;
			}
		}

		// Each loop pass asks for index 0. The first output file that opens as an Icon is saved
		// and returned after ReleaseIcons; open failures are swallowed and the loop continues.
		AdminStudioSharedLib.ASUtility icons = new AdminStudioSharedLib.ASUtilityClass();
		if (icons.LoadIcons(fileName, -1)) {
			int count = icons.GetIconCount();
			for (int x = 0; x < count; x++) {
				string outputFileName = null;
				if (icons.GetIconFile(0, ref outputFileName)) {
					try {
						using (Icon outputIcon = new Icon(outputFileName)) {
							if (outputIcon != null) {
								using (MemoryStream stream = new MemoryStream()) {
									outputIcon.Save(stream);
									icons.ReleaseIcons();
									return stream.GetBuffer();
								}
							}
						}
					}
					catch
					{
						//No handling necessary.
					}
				}
			}
			icons.ReleaseIcons();
		}

		try {
			Uri uri;
			// Associated-icon lookup runs only for absolute, non-UNC URIs. A rooted local path
			// such as C:\app.exe parses as an absolute file URI and qualifies, while relative
			// paths and \\server shares fall through to null.
			if (Uri.TryCreate(fileName, UriKind.Absolute, out uri) && !uri.IsUnc) {
				using (Icon associatedIcon = Icon.ExtractAssociatedIcon(fileName)) {
					if (associatedIcon != null) {
						using (MemoryStream stream = new MemoryStream()) {
							associatedIcon.Save(stream);
							return stream.GetBuffer();
						}
					}
				}
			}
		}
		catch {
			AdminStudio.Logger.Logging.logger.Debug(string.Format("Failed to load image '{0}'", fileName));
		}
		return null;
	}
    }

    /// <summary>
    /// Factory overloads that forward to the matching FNConnectionInfo constructors and return the
    /// interface type. DebuggerStepThrough makes the debugger step over them.
    /// </summary>
    [DebuggerStepThrough]
    public static class FNConnectionInfoHelper
    {
        public static IFNConnectionInfo GetConnectionInfo(string server, string database, string userid, string password)
        {
            return new FNConnectionInfo(server, database, userid, password);
        }

        public static IFNConnectionInfo GetConnectionInfo(string server, string database)
        {
            return new FNConnectionInfo(server, database);
        }

        public static IFNConnectionInfo GetConnectionInfo(string connectionInfo)
        {
            return new FNConnectionInfo(connectionInfo);
        }
    }

    /// <summary>
    /// Converts between images, icons and byte buffers, with the same DestroyIcon handling as
    /// IconExtractor.
    /// </summary>
    public class ImageHelper
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// The image must be a Bitmap; the as-cast gives null for any other Image subtype before
        /// GetHicon is called.
        /// </summary>
        public static byte[] ImageToByte(System.Drawing.Image iconImage)
        {
            IntPtr hIcon = (iconImage as Bitmap).GetHicon();
            try
            {
                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hIcon);
                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                icon.Save(stream);
                return stream.GetBuffer();
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// The stream is left open on purpose: the returned Icon is created from it. size selects
        /// which image in a multi-image icon is used.
        /// </summary>
        public static System.Drawing.Icon ByteToIcon(byte[] iconBuffer, System.Drawing.Size size)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(iconBuffer);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return new System.Drawing.Icon(stream, size);
        }

        /// <summary>
        /// Image.FromStream needs its stream to stay open for the lifetime of the returned image,
        /// so this stream is not disposed here.
        /// </summary>
        public static System.Drawing.Image ByteToImage(byte[] iconBuffer)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(iconBuffer);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return System.Drawing.Image.FromStream(stream);
        }

    }

    /// <summary>
    /// Thin wrappers over Json.NET with default settings. Inside this namespace this class takes
    /// precedence over Newtonsoft.Json.JsonConverter for unqualified references.
    /// </summary>
    public class JsonConverter
    {
        public static T Deserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
        /// <summary>
        /// Parses the JSON, strips matching properties at every depth and re-serializes it.
        /// JToken.ToString produces indented output, so formatting can differ from the input.
        /// </summary>
        public static string RemoveProperties(string json, string[] fields)
        {
            JToken token = JToken.Parse(json);
            RemoveJProperties(token, fields);

            return token.ToString();
        }
        /// <summary>
        /// Walks objects and arrays recursively. Primitive tokens end the recursion.
        /// </summary>
        private static void RemoveJProperties(JToken token, string[] fields)
        {
            if (token.Type == JTokenType.Object)
            {
                // ToList takes a snapshot of the properties, because removing a property while
                // enumerating the live Children sequence would break the enumeration.
                foreach (JProperty prop in token.Children<JProperty>().ToList())
                {
                    bool matched = false;
                    if (prop.Name.In(fields))
                    {
                        prop.Remove();
                        matched = true;
                    }
                    
                    // A removed property's value is not visited, so the removal takes its whole
                    // subtree. Kept properties are searched further, so {"a":{"b":1}} with fields
                    // ["b"] becomes {"a":{}}.
                    if (!matched)
                    {
                        RemoveJProperties(prop.Value, fields);
                    }
                }
            }
            else if (token.Type == JTokenType.Array)
            {
                // Array elements are never removed themselves; only properties inside object
                // elements can be removed.
                foreach (JToken child in token.Children())
                {
                    RemoveJProperties(child, fields);
                }
            }
        }

    }

    public static class LINQExtensions
    {

       /// <summary>
       /// Lazily yields the first item for each distinct key, in source order, using the key type's
       /// default equality. For example, keying the words "ab", "ac", "b" by their first letter
       /// yields "ab" and "b".
       /// </summary>
       public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> observedKeys = new HashSet<TKey>();

            foreach (TSource item in source)
            {
                if (observedKeys.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The first inner list seeds the set and each later list narrows it. For example,
        /// [[1,2,3],[2,3,4],[3,5]] gives [3]. Duplicates collapse, the result order is whatever the
        /// HashSet enumerates, and a null or empty outer list gives an empty list.
        /// </summary>
        public static List<T> IntersectAll<T>(this List<List<T>> lists)
        {
            if (lists == null)
                return new List<T>();

            HashSet<T> hashSet = null;
            foreach (var list in lists)
            {
                if (hashSet == null)
                    hashSet = new HashSet<T>(list);
                else
                    hashSet.IntersectWith(list);
            }
            return hashSet != null ? hashSet.ToList() : new List<T>();
        }

        /// <summary>
        /// Returns the first list's distinct items minus everything in the later lists. For
        /// example, [[1,2,3],[2],[3,4]] gives [1]. A null or empty outer list gives an empty list.
        /// </summary>
        public static List<T> ExceptAll<T>(this List<List<T>> lists)
        {
            if (lists == null)
                return new List<T>();

            HashSet<T> hashSet = null;
            foreach (var list in lists)
            {
                if (hashSet == null)
                    hashSet = new HashSet<T>(list);
                else
                    hashSet.ExceptWith(list);
            }
            return hashSet != null ? hashSet.ToList() : new List<T>();
        }

        /// <summary>
        /// Lazily maps each item, applying replaceAction only where condition holds; other items
        /// pass through unchanged.
        /// </summary>
        public static IEnumerable<T> Replace<T>(this IEnumerable<T> items, Predicate<T> condition, Func<T, T> replaceAction)
        {
            return items.Select(item => condition(item) ? replaceAction(item) : item);
        }

	  /// <summary>
	  /// Combines the null check and Any so callers can test possibly-null sequences in one call.
	  /// </summary>
	  public static bool NotNullAndAny<T>(this IEnumerable<T> list)
	  {
		  return (list != null && list.Any());
	  }
	}

    public class MD5Helper
    {
        private MD5Helper()
        {
        }

        /// <summary>
        /// Returns the 32-character uppercase hex MD5 digest of the input.
        /// </summary>
        public static string GetMD5(string input)
        {
            // Use input string to calculate MD5 hash
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns each non-ASCII character into '?', so strings that differ only
            // in such characters hash the same.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" formats each byte as two uppercase hex digits with a leading zero, so 0x0A
                // becomes "0A".
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }
    }

    public static class MethodHelper
    {
	  /// <summary>
	  /// Throws on the first null argument, or on the first string argument that is empty.
	  /// Non-string arguments are only null-checked, and an empty args array passes. An empty
	  /// message selects the built-in default text.
	  /// </summary>
	  public static void ParamNullOrEmptyCheck(string message, params object[] args)
	  {
		  foreach (object arg in args)
		  {
			  if (arg == null || (arg is String && string.IsNullOrEmpty((string)arg)))
			  {
				  throw new ArgumentNullException(string.IsNullOrEmpty(message) ? @"{0} argument cannot be null or empty" : message);
			  }
		  }
	  }

      public static void ParamNullOrEmptyCheck(params object[] args)
      {
          ParamNullOrEmptyCheck(string.Empty, args);
      }

	  public static void ParamNullCheck(params object[] args)
	  {
		  ParamNullCheck(string.Empty, args);
	  }

	  /// <summary>
	  /// Like ParamNullOrEmptyCheck, but empty strings pass; only null throws.
	  /// </summary>
	  public static void ParamNullCheck(string message, params object[] args)
	  {
		  foreach (object arg in args)
		  {
			  if (arg == null)
			  {
				  throw new ArgumentNullException(string.IsNullOrEmpty(message) ? @"{0} argument cannot be null" : message);
			  }
		  }
	  }
    }
    
    /// <summary>
    /// Sets the protected DescriptionValue so the inherited Description property returns the given
    /// text.
    /// </summary>
    public class CustomDescriptionAttribute : DescriptionAttribute
    {
        public CustomDescriptionAttribute(string description)
        {
            // Save the description.
            DescriptionValue = description;
        }
    }

    public static class PackageTypeExtensions
    {
	  /// <summary>
	  /// True for the thirteen listed types. IsSCCMType accepts this same set plus eptIPSW.
	  /// </summary>
	  public static bool HasDetailView(this PackageType packageType)
	  {
		  switch (packageType)
		  {
			  case PackageType.eptAppV:
			  case PackageType.eptMSI:
			  case PackageType.eptEXE:
			  case PackageType.eptAppx:
			  case PackageType.eptAPPXDL:
			  case PackageType.eptXAPDL:            
			  case PackageType.eptIOS:
                    case PackageType.eptAPK:
                    case PackageType.eptAPKDL:
			  case PackageType.eptIOSDL:
			  case PackageType.eptAppxC:
			  case PackageType.eptPS1:
                    case PackageType.eptMSIX:
				    return true;
			  default:
				  return false;
		  }
	  }

	  public static bool IsSCCMType(this PackageType packageType)
	  {
		  switch (packageType)
		  {
			  case PackageType.eptMSI:
			  case PackageType.eptAppV:
			  case PackageType.eptEXE:
			  case PackageType.eptAppx:
			  case PackageType.eptIOS:
			  case PackageType.eptIPSW:
                    case PackageType.eptAPK:
                    case PackageType.eptAPKDL:
			  case PackageType.eptIOSDL:
			  case PackageType.eptAPPXDL:
			  case PackageType.eptXAPDL:            
			  case PackageType.eptAppxC:
			  case PackageType.eptPS1:
                    case PackageType.eptMSIX:
				    return true;
			  default:
				  return false;
		  }
	  }

	  /// <summary>
	  /// Only MSI, EXE and PS1 packages qualify.
	  /// </summary>
	  public static bool IsAltirisType(this PackageType packageType)
	  {
		  switch (packageType)
		  {
			  case PackageType.eptMSI:
			  case PackageType.eptEXE:
			  case PackageType.eptPS1:
				  return true;
			  default:
				  return false;
		  }
	  }

	  public static bool IsCasperType(this PackageType packageType)
	  {
		  return (packageType == PackageType.eptPKG || packageType == PackageType.eptDMG);
	  }

	  public static bool IsCitrixServerType(this PackageType packageType)
	  {
		  return (packageType == PackageType.eptAppV || packageType == PackageType.eptCitrix);
	  }

	  /// <summary>
	  /// The five deep-link types. SupportsTest accepts the same set except eptAppDL.
	  /// </summary>
	  public static bool IsDeepLinkType(this PackageType packageType)
	  {
		  switch (packageType)
		  {
			  case PackageType.eptAppDL:
			  case PackageType.eptAPPXDL:
			  case PackageType.eptXAPDL:
			  case PackageType.eptIOSDL:
                    case PackageType.eptAPKDL:
				    return true;
			  default:
				  return false;
		  }
	  }

	  public static bool SupportsTest(this PackageType packageType)
	  {
		  switch (packageType)
		  {
			  case PackageType.eptAPPXDL:
			  case PackageType.eptXAPDL:            
			  case PackageType.eptIOSDL:
                    case PackageType.eptAPKDL:
				    return true;
			  default:
				  return false;
		  }
	  }
    
    /// <summary>
    /// Same three-stage fallback as IconExtractor.ExtractFromFile. Here only .ico files are loaded
    /// directly, and nothing is logged. The associated-icon stage runs for any path, with no URI
    /// check, and any exception returns null.
    /// </summary>
    public static byte[] ExtractIcon(string fileName)
    {
        if (Path.GetExtension(fileName).Equals(".ico", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    MemoryStream stream = new MemoryStream();
                    Icon icon = new Icon(fileName);
                    icon.Save(stream);
                    return stream.GetBuffer();
                }
                catch (Exception)
                {
                    return null;
                }
            }

            AdminStudioSharedLib.ASUtility icons = new AdminStudioSharedLib.ASUtilityClass();
            if (icons.LoadIcons(fileName, -1))
            {
                int count = icons.GetIconCount();

                for (int x = 0; x < count; x++)
                {
                    string outputFileName = null;
                    if (icons.GetIconFile(0, ref outputFileName))
                    {
                        try
                        {
                            MemoryStream stream = new MemoryStream();
                            Icon icon = new Icon(outputFileName);
                            icon.Save(stream);
                            icons.ReleaseIcons();
                            return stream.GetBuffer();
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }

                icons.ReleaseIcons();
            }

            try
            {
                using (Icon associatedIcon = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
                {
                    MemoryStream stream = new MemoryStream();
                    associatedIcon.Save(stream);
                    return stream.GetBuffer();
                }
            }
            catch
            {
                return null;
            }
        }
    }

    public static class PathExtensions 
    {
	  /// <summary>
	  /// Return everything up to the last path seperator, *including* separator...
	  /// Return the exact sub-string that includes the directory of the path.
	  /// (can't use System.IO.Path.GetDirString as it doesn't differentiate / and \)
	  /// </summary>
        public static string dir(this string inputString)
        {
            return path_dir(inputString);
        }

        /// <summary>
        /// Only backslash counts as a separator. For "C:\dir\file.txt" the last backslash is at 6
        /// and the root "C:\" has length 3, so the result is "C:\dir\". For "C:\file.txt" the
        /// offset 2 is inside the root, so just "C:\" is returned.
        /// </summary>
        public static string path_dir(this string inputString, bool includeSlash = false, bool removeDrive = false)
        {
            string path = inputString;

            int offset = path.LastIndexOf('\\');
            string drive = "";
            // UNC paths skip the root lookup, so driveLen is 0. "\\srv\share\f" yields
            // "\\srv\share\".
            if (!path_is_unc(path))
            {
                drive = System.IO.Path.GetPathRoot(path);
            }
            int driveLen = drive.Length;

            // With no backslash at all, the root is returned. For a bare "file.txt", GetPathRoot
            // gives an empty string, so the result is empty.
            if (offset != -1 && offset >= driveLen)
            {
                path = path.Substring(0, offset + 1);
            }
            else
            {
                //return back the whole string if the drive letter is all that is present
                path = drive;
            }
            return path;
        }

        public static string remove_char_end(this string inputString, char ch)
        {
            return inputString.TrimEnd(new char[] { ch });
        }

        /// <summary>
        /// Appends a backslash unconditionally, so an input already ending in one gets two.
        /// </summary>
        public static string path_add_last_slash(this string inputString)
        {
            return inputString + @"\";
        }

        /// <summary>
        /// Treats any string starting with two backslashes as UNC; forward-slash forms are not
        /// recognized.
        /// </summary>
        public static bool path_is_unc(this string inputString)
        {
            return (inputString.StartsWith(@"\\"));
        }


        /// <summary>
        /// Return just the file name of the given path, excluding the extension and directory.
        /// </summary>
        public static string filename(this string inputString)
        {
            // Everything after the directory part from dir. The dot >= start test ignores dots in
            // folder names: "C:\a.b\c" has start 7 and its dot at 3, so it returns "c" rather than
            // cutting at the folder's dot.
            int start = dir(inputString).Length;

            int dot = inputString.LastIndexOf('.');
            if (dot != -1 && dot >= start)
            {  // remove any extension
                return inputString.Substring(start, dot - start);
            }
            return inputString.Substring(start);
        }

        /// <summary>
        /// Unlike filename, this relies on System.IO.Path, which treats both / and \ as separators.
        /// </summary>
        public static string path_file(this string inputString, bool stripExtension = false)
        {
            return stripExtension ? Path.GetFileNameWithoutExtension(inputString) : Path.GetFileName(inputString);
        }
        public static string path_ext(this string inputString)
        {
            return Path.GetExtension(inputString);
        }
    }


} // namespace
