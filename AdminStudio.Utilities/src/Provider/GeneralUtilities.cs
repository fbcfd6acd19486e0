/*
 * Resolves installation, shared and temporary folder paths from registry values, falling back to
 * paths derived from the running executable. Reads and writes catalog-held settings through one
 * CatalogHelper: server connections, the software repository, rule lists and the
 * extended-attributes file. Passwords are encrypted before they are stored and decrypted when they
 * are read. Static helpers cover enum description lookup, SQL literal and template formatting, UNC
 * connection and impersonation, and URL query strings. The instance members share the helper and
 * the connection string, which SetAppCatalogConnectionString keeps in step.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using AdminStudio.Logger;
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.Provider.Catalog;
using AdminStudio.Utilities.Provider.INI;
using AdminStudio.Utilities.Provider.MSI;
using AdminStudio.Utilities.Provider.Reg;
using AdminStudioSharedLib;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Linq;
using Microsoft.Deployment.WindowsInstaller.Package;
using Newtonsoft.Json;
using DataTable = System.Data.DataTable;

namespace AdminStudio.Utilities.Provider
{
    /// <summary>
    /// Instance members depend on the catalog connection given at construction or later through
    /// SetAppCatalogConnectionString; the static members use no instance state.
    /// </summary>
    public class GeneralUtilities
    {
        /// <summary>
        /// Used by SanitizeParameter for DateTime literals. FFF drops trailing zero fraction
        /// digits, so 120 ms is written as .12 rather than .120.
        /// </summary>
        public const string DateFormatSupported = "yyyy-MM-dd HH:mm:ss.FFF";

        private readonly CatalogHelper _catalogHelper;
        private readonly EncryptionUtilClass _encrypt;
        private string _connectionString;
        /// <summary>
        /// Captured once when the type is first used. It is the process's own main module, so
        /// instance path lookups and GetProductVersion describe whichever executable loaded this
        /// library.
        /// </summary>
        private static readonly ProcessModule MainModule = Process.GetCurrentProcess().MainModule;

        /// <summary>
        /// Called by GetUNCPath with info level 1: first to learn the buffer size it needs, then to
        /// fill that buffer.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int WNetGetUniversalName(string lpLocalPath, [MarshalAs(UnmanagedType.U4)] int dwInfoLevel, IntPtr lpBuffer, [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize);

        /// <summary>
        /// Used by ImpersonateIfRequired to open a connection to a share root with explicit
        /// credentials; flags 0 and the null trailing arguments ask for no redirection and no
        /// access-name output.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern int WNetUseConnection(IntPtr hwndOwner, WNetConnection.NETRESOURCE lpNetResource, string lpPassword, string lpUserID, int dwFlags, string lpAccessName, string lpBufferSize, string lpResult);

        /// <summary>
        /// An empty connection string is passed to CatalogHelper as is; catalog calls will only
        /// work once SetAppCatalogConnectionString has supplied a real one.
        /// </summary>
        public GeneralUtilities(string appCatalogConnectionString = "")
        {
            _catalogHelper = new CatalogHelper(appCatalogConnectionString);
            _encrypt = new EncryptionUtilClass();
            // The connection string is kept per instance and is updated by
            // SetAppCatalogConnectionString.
            _connectionString = appCatalogConnectionString;
        }

        /// <summary>
        /// Both copies must change together: CatalogHelper uses its own copy for catalog queries,
        /// and _connectionString is handed to MsiHelper by GetCustomRules.
        /// </summary>
        public void SetAppCatalogConnectionString(string appCatalogConnectionString)
        {
            _catalogHelper.ConnectionString = appCatalogConnectionString;
            _connectionString = appCatalogConnectionString;
        }

        /// <summary>
        /// Retrieves the install location of AdminStudio.
        /// </summary>
        /// <returns></returns>
        public string GetASProductLocation()
        {
            // The empty-string default makes a missing registry value fall through to the derived
            // location below.
            string productLocation = RegHelper.regMachineSftISASxx.GetValue("Product Location", "").ToString();

            if (String.IsNullOrEmpty(productLocation))
            {
                // This value is only kept in the standalone branch; in the other branch it is
                // replaced by the host executable's folder.
                productLocation = GetProductLocation();

                //Computing Product Location--AM Professional is runnig remotely
                if (MainModule.FileName.EndsWith("AdminStudio.exe") || MainModule.FileName.EndsWith("ProcessTemplateEditor.exe"))
                {
                    productLocation = Path.GetDirectoryName(MainModule.FileName);
                }
                else //If AMPro is running in standalone mode
                {
                    // Walks two folders up from the executable's folder: an exe at
                    // C:\A\B\C\tool.exe gives C:\A\B\C, then C:\A\B, then C:\A.
                    productLocation = Path.GetDirectoryName(Path.GetDirectoryName(productLocation));
                }
            }

            return productLocation;
        }

        /// <summary>
        /// Retrieves the install location of AppManager.
        /// </summary>
        /// <returns></returns>
        public string GetAppMgrProductLocation()
        {
            // Same pattern as GetASProductLocation: a registry value first, then a location
            // derived from the running process.
            string appMgrProductLocation = RegHelper.regMachineSftISASCSxxMain.GetValue("Product Location", "").ToString();

            //Fallback- In case of Network shared installation for Biz App
            if (String.IsNullOrEmpty(appMgrProductLocation))
            {
                appMgrProductLocation = GetProductLocation();

                //Computing Product Location--AM Professional is runnig remotely
                if (MainModule.FileName.EndsWith("ISCMIDE.exe"))
                {
                    appMgrProductLocation = Path.GetDirectoryName(MainModule.FileName);
                }
                else //If AMPro is running in standalone mode
                {
                    // GetASProductLocation may itself fall back to the two-levels-up rule, so the
                    // result here is that folder plus Common.
                    appMgrProductLocation = Path.Combine(GetASProductLocation(), "Common");
                }
            }

            return appMgrProductLocation;
        }

        public string GetInstallShieldPath()
        {
            try
            {
                // Opens an app-registration-style subkey beneath RegHelper.IS_BASE_RegKey under
                // HKLM; a null key means the tool is not registered on this machine.
                using (RegistryKey isdevKey = Registry.LocalMachine.OpenSubKey(RegHelper.IS_BASE_RegKey + "\\isdev.exe"))
                {
                    if (isdevKey != null)
                    {
                        var path = isdevKey.GetValue("Path");
                        if (path != null)
                        {
                            Logging.logger.Info(string.Format("GetInstallShieldPath:Path for InstallShield-> {0}", path as string));
                            // A registry value that exists but is not a string makes the as cast
                            // yield null, so callers can receive null as well as an empty string.
                            return path as string;                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("ApplicationLauncher:Exception Occured-> {0}", ex.Message));
            }

            // Reached when the key or the Path value is missing, or when reading the registry
            // threw.
            return string.Empty;
        }

        #region Temp Location

        public string GetTempLocation()
        {
            var tempPath = RegHelper.regMachineSftISASCSxxMain.GetValue("Temp Location", "").ToString();

            if (String.IsNullOrEmpty(tempPath))
            {
                // Path.GetTempPath returns the user's temp folder with a trailing separator; a
                // registry-configured value is returned exactly as stored.
                tempPath = Path.GetTempPath();
            }

            return tempPath;
        }

        #endregion

        /// <summary>
        /// Retrieves the shared location (Common) of AdminStudio.
        /// </summary>
        /// <returns></returns>
        public string GetAppMgrSharedLocation()
        {
            return Path.Combine(GetSharedLocation(), "Common");
        }

        public string GetHelpLocation()
        {
            var defaultHelpLocation = Path.Combine(GetSharedLocation(), "Help");
            // The per-user value wins over the default built from the machine shared location.
            return RegHelper.regUserSftISAS.GetValue("Help Location", defaultHelpLocation).ToString();
        }

        public string GetProductVersion()
        {
            // Only the major and minor parts are used: product version 12.0.3 gives "12.0".
            return String.Format("{0}.{1}", MainModule.FileVersionInfo.ProductMajorPart, MainModule.FileVersionInfo.ProductMinorPart);
        }

        /// <summary>
        /// Retrieves location where .ini files are stored
        /// </summary>
        /// <returns></returns>
        public string GetSharedLocation()
        {
            // The default sits under the 32-bit Program Files folder and is used only when the
            // machine-level Shared Location value is absent.
            var defaultSharedLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "AdminStudio Shared");
            return RegHelper.regMachineSftISASxx.GetValue("Shared Location", defaultSharedLocation).ToString();
        }

        public string GetConflictFile()
        {
            var defaultConflictFile = Path.Combine(GetAppMgrSharedLocation(), "isconflict.ace");
            // A configured path is used only if the file exists on disk; otherwise the default in
            // the Common shared folder is returned, whether or not that file exists.
            var conflictFile = RegHelper.regMachineSftISASCSConflict.GetValue("ACEFile", defaultConflictFile).ToString();

            conflictFile = File.Exists(conflictFile) ? conflictFile : defaultConflictFile;

            return conflictFile;
        }

        /// <summary>
        /// Retrives Custom ACERules File.
        /// </summary>
        /// <returns></returns>
        public string GetCustomConflictFile()
        {
            var defaultCustomRulesFile = Path.Combine(GetAppMgrSharedLocation(), "CustomConflictFile.ace");
            var customRulesFile = RegHelper.regMachineSftISASCSConflict.GetValue("CustomACEFile", defaultCustomRulesFile).ToString();
            // Same existence rule as GetConflictFile: a configured custom rules file that is
            // missing falls back to the default name.
            customRulesFile = File.Exists(customRulesFile) ? customRulesFile : defaultCustomRulesFile;

            return customRulesFile;
        }

        public static string GetAFPluginDirectory()
        {
            // The default is built from Environment.CurrentDirectory, so it depends on the working
            // directory at call time, not on the executable's folder.
            return RegHelper.regMachineSftISASPluginPriority.GetValue("Plugin Directory", Path.Combine(Environment.CurrentDirectory, "Plugins\\")).ToString();
        }

        #region Custom Attribute Get/Set

        /// <summary>
        /// Fetches Custom Attributes File from DB without fail
        /// </summary>
        /// <returns></returns>
        public string GetExtendedAttributesDataFile()
        {
            var customAttributesFile = string.Empty;

            try
            {
                // Catalog or connection failures are logged, not thrown; the finally block below
                // still supplies a usable path.
                customAttributesFile = _catalogHelper.ExtendedAttributesDataFile;
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex.ToString());
            }
            finally
            {
                // Runs after both success and failure, so an empty catalog value and an exception
                // both end with the default XML file in the shared location.
                if (string.IsNullOrEmpty(customAttributesFile))
                {
                    customAttributesFile = Path.Combine(GetSharedLocation(), "EA_Default.xml");
                }
            }

            return customAttributesFile;
        }

        public bool SetExtendedAttributesDataFile(string extendedAttributesDataFile)
        {
            try
            {
                // Returns the catalog helper's own result; a thrown exception is logged and turned
                // into false below.
                return _catalogHelper.SetExtendedAttributesDataFile(extendedAttributesDataFile);
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex.ToString());
            }

            return false;
        }

        #endregion

        #region server details

        public bool IsAMSAccessible()
        {
            string serverUrl = GetASESUrl();
            if (string.IsNullOrWhiteSpace(serverUrl) || serverUrl.Length <= 8) return false;
            try
            {
                // A URL that still cannot be parsed, or a ping that throws, is caught below and
                // reported as not accessible.
                Uri baseUri = new Uri(serverUrl);
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(baseUri.Host, 255); // Just ping the base url, no need to use any parameter. The timeout is 255 milliseconds.
                // Only the host name is pinged; any status other than Success, such as a timeout,
                // gives false.
                return reply.Status == IPStatus.Success;
            }
            catch (Exception ex)
            {
                Logging.logger.Warn("Could not connect to AES server", ex);
                return false;
            }
        }

        public string GetASESUrl()
        {
            // The URL is read from the [AdminStudio Enterprise Server] section, key URL, of the
            // shared INI file.
            var iniHelper = new INIHelper(GetSharedINIFile());
            string value = iniHelper.IniReadValue("AdminStudio Enterprise Server", "URL", "");
            if (!value.StartsWith("http://") && !value.StartsWith("https://")) value = "http://" + value;
            if (value.EndsWith("/") && value != "http://" && value != "https://") value = value.TrimEnd('/');
            return value;
        }

        #endregion

        #region get common shared exe locations

        /// <summary>
        /// Unlike the instance lookups, this reads the process module afresh on each call and
        /// ignores the registry.
        /// </summary>
        public static string GetProductLocation()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        public string GetSupportLocation()
        {
            // Based on the executable's folder, not on GetASProductLocation, so it can differ from
            // GetProgramLocation when the registry points elsewhere.
            return Path.Combine(GetProductLocation(), "Support");
        }

        public string GetProgramLocation()
        {
            return Path.Combine(GetASProductLocation(), "Program");
        }

        /// <summary>
        /// Retrieves Orca cub file path
        /// </summary>
        /// <returns></returns>
        public string GetMsiValidatationFile()
        {
            // The .cub files are validation rule databases; these two methods only build their
            // paths and do not check that the files exist.
            return Path.Combine(GetSupportLocation(), "dariace.cub");
        }

        /// <summary>
        /// Retrieves Merger cub file path
        /// </summary>
        /// <returns></returns>
        public string GetMsmValidatationFile()
        {
            return Path.Combine(GetSupportLocation(), "MergeMod.cub");
        }

        /// <summary>
        /// Retrieves complete correct path for Shared AdminStudio.ini file
        /// </summary>
        /// <returns>File Path</returns>
        public string GetSharedINIFile()
        {
            // Both the server URL and other shared settings are read from this INI file, so a
            // change of Shared Location in the registry moves all of them.
            return Path.Combine(GetSharedLocation(), @"Shared AdminStudio.ini");
        }

        /// <summary>
        /// Retrieves install location (Common) of AdminStudio
        /// </summary>
        /// <returns>File Path</returns>
        public string GetCommonLocation()
        {
            return Path.Combine(GetASProductLocation(), "Common");
        }

        #endregion

        /// <summary>
        /// Retrieves available server information for specified server type.
        /// </summary>
        /// <param name="serverType">Server type</param>
        /// <returns>List<ServerConnectionInfo></ServerConnectionInfo></returns>
        public List<ServerConnectionInfo> GetServerOptions(string serverType)
        {
            // Stays null if the catalog call throws, so callers must handle a null list as well as
            // an empty one.
            List<ServerConnectionInfo> connectionList = null;
            try
            {
                connectionList = _catalogHelper.GetServerConnectionInfo(serverType);

                // Decrypts in place on the objects the catalog helper returned; the DecryptString2
                // branch uses the external EncryptionUtility, the else branch the keyed scheme
                // with its marker suffix.
                connectionList.ForEach(x =>
                    {
                        // Connections named "WelrotecBus" use the second encryption scheme; all
                        // others use the key-based scheme in DecryptString.
                        if (string.Compare(x.Name, "WelrotecBus", true) == 0)
                        {
                            x.Password = DecryptString2(x.Password);
                            x.SharePassword = DecryptString2(x.SharePassword);
                        }
                        else
                        {
                            x.Password = DecryptString(x.Password);
                            x.SharePassword = DecryptString(x.SharePassword);
                        }
                    });
            }
            catch (Exception ex)
            {
            }

            return connectionList;
        }

        private String EncryptStringStripSQLEscape(String field)
        {
            // Null or empty passes through unchanged, so an unset password is stored as it was
            // rather than as ciphertext.
            if (String.IsNullOrEmpty(field)) return field;

            field = EncryptString(field);

            // Doubling single quotes lets the ciphertext sit inside a SQL string literal;
            // DecryptString expects text without that doubling, as it is read back.
            return field.Replace("'", "''");
        }


        /// <summary>
        /// Sets Connection information for specified server.
        /// </summary>
        /// <param name="connectionInfo">Server connection information</param>
        /// <returns>bool - true if connection information was successfully set; otherwise false.</returns>
        public bool SetServerConnectionInfo(ServerConnectionInfo connectionInfo)
        {
            try
            {
                // The plain values are saved so they can be put back after the encrypted copies
                // have been written to the catalog.
                var password = connectionInfo.Password;
                connectionInfo.Password = EncryptStringStripSQLEscape(connectionInfo.Password);

                var sharePassword = connectionInfo.SharePassword;
                connectionInfo.SharePassword = EncryptStringStripSQLEscape(connectionInfo.SharePassword);

                var status = _catalogHelper.SetServerConnectionInfo(connectionInfo);

                // Restoring the plain passwords leaves the caller's object as it was passed in
                // when the save completes, whether it returns true or false.
                connectionInfo.Password = password;
                connectionInfo.SharePassword = sharePassword;

                return status;
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
            }

            return false;
        }


        public bool SetConnectionPlugin(ServerConnectionInfo connectionInfo, Guid pluginID)
        {
            try
            {
                // Any exception from the catalog is logged and reported as false.
                return _catalogHelper.SetConnectionPlugin(connectionInfo, pluginID);
            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Retrieves the Software Repository Settings
        /// </summary>
        /// <returns></returns>
        public SoftwareRepositoryInfo GetSoftwareRepositoryOptions()
        {
            SoftwareRepositoryInfo softwareRepository = null;

            try
            {
                softwareRepository = _catalogHelper.GetSoftwareRepository();

                // Only a non-empty proxy password is decrypted; the repository object is otherwise
                // returned as the catalog built it, or null if reading failed.
                if (softwareRepository != null && !string.IsNullOrEmpty(softwareRepository.ProxyPassword))
                {
                    softwareRepository.ProxyPassword = DecryptString(softwareRepository.ProxyPassword);
                }
            }
            catch (Exception ex)
            {
            }

            return softwareRepository;
        }

        /// <summary>
        /// Sets the Software Repository Settings
        /// </summary>
        /// <param name="softwareRepositoryOptions"></param>
        public void SetSoftwareRepositoryOptions(SoftwareRepositoryInfo softwareRepositoryOptions)
        {
            try
            {
                var encryptedPassword = string.Empty;
                // An empty or missing proxy password is written as an empty string; any other
                // value is encrypted and its quotes doubled, as in EncryptStringStripSQLEscape.
                if (softwareRepositoryOptions != null && !string.IsNullOrEmpty(softwareRepositoryOptions.ProxyPassword))
                {
                    encryptedPassword = softwareRepositoryOptions.ProxyPassword;
                    encryptedPassword = EncryptString(encryptedPassword);
                    encryptedPassword = encryptedPassword.Replace("'", "''");
                }
                // softwareRepositoryOptions is dereferenced here without the null check above, so
                // a null argument ends in the empty catch below and nothing is saved.
                _catalogHelper.SetSoftwareRepository(softwareRepositoryOptions.ProxyUserID, encryptedPassword, softwareRepositoryOptions.SoftwareRepositoryLocation, softwareRepositoryOptions.SchemaVersion);
            }
            catch (Exception)
            {
               
            }
        }

        public List<AceInfo> GetAllACEs()
        {
            // The returned list is the best-practice list with the conflict and WTS entries
            // appended, in that order.
            List<AceInfo> aceList = _catalogHelper.GetBestPracticeACEList();
            List<AceInfo> conflictAces = _catalogHelper.GetConflictACEList();
            List<AceInfo> wtsAces = _catalogHelper.GetWTSACEList();

            aceList.AddRange(conflictAces);
            aceList.AddRange(wtsAces);

            return aceList;
        }

        public List<AceInfo> GetCustomRules()
        {
            var customRulesFile = GetCustomConflictFile();

            var msiHelper = new MsiHelper();
            // Rules are read from the custom rules file rather than the catalog; the catalog only
            // provides each rule's enabled status.
            List<AceInfo> customRuleList = msiHelper.GetSourceAces(customRulesFile, (int)Operation.ALL_GET_MSI_RULES, _connectionString);

            List<AceInfo> databaseActiveTestList = _catalogHelper.GetCustomACEList();
            foreach (var customRule in customRuleList)
            {
                // Matched by exact TestName; the first catalog row with that name supplies the
                // status, and file rules with no row keep the status read from the file.
                var activeTest = databaseActiveTestList.Find(p => p.TestName == customRule.TestName);
                if (activeTest != null)
                {
                    customRule.TestStatus = activeTest.TestStatus;
                }
            }
            return customRuleList;

        }

        /// <summary>
        /// Joins the names of enabled rules of one test type with semicolons: enabled A and C plus
        /// disabled B, all of that type, give "A;C".
        /// </summary>
        public string GetSelectedCustomRules(List<AceInfo> customACERules, int testType)
        {
            var sbCustomACERules = new StringBuilder();

            foreach (var ace in customACERules)
            {
                if (ace.TestStatus && ace.TestType == testType)
                {
                    sbCustomACERules.Append(ace.TestName).Append(";");
                }
            }

            if (sbCustomACERules.Length > 0)
            {
                // Removes the trailing separator; with no match the builder is empty and an empty
                // string is returned.
                sbCustomACERules.Remove(sbCustomACERules.Length - 1, 1);
            }

            return sbCustomACERules.ToString();
        }

        #region Encryption and Decryption Routine

        public string EncryptString(string str)
        {
            if (str == null || str.Equals(string.Empty))
            {
                return string.Empty;
            }

            // The fixed marker appended here is looked for and cut off by DecryptString after
            // decryption.
            str = str + "StUdIo"; //This is to validate the string after decryption
            // The same literal key is used in DecryptString; values encrypted with one key cannot
            // be read back with another.
            return _encrypt.EncryptString(str, "ENCRYPTION_KEY_PLACEHOLDER");
        }

        public string DecryptString(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString))
            {
                return string.Empty;
            }

            var decryptedString = _encrypt.DecryptString(encryptedString, "ENCRYPTION_KEY_PLACEHOLDER");

            if (!String.IsNullOrEmpty(decryptedString))
            {
                // Cuts from the last occurrence of the marker to the end, so "abc" stored as "abc"
                // plus marker comes back as "abc"; text without the marker is returned as
                // decrypted.
                int hashIndex = decryptedString.LastIndexOf("StUdIo");
                if (hashIndex != -1)
                {
                    decryptedString = decryptedString.Remove(hashIndex);
                }
            }

            return decryptedString;
        }

        #endregion Encryption and Decryption Routine

        #region get description for Enum

        public static string GetEnumDescription(Enum value)
        {
            // value.ToString() only names a field for a single defined member; a flag combination
            // or an undefined value such as (MyEnum)99 yields no field and falls back to ToString.
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return value.ToString();
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first DescriptionAttribute on the member is used; with none, the member
            // name is returned.
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// Test Attribute can have multiple DescriptionAttribute on a single Enum. This method fetches the correct TestDescriptionAttribute and its description
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumTestDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return value.ToString();
            }
 
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    // TestDescriptionAttribute is a DescriptionAttribute subtype, so it shows up
                    // in this array; the first one found is preferred over plain descriptions.
                    if (desc is TestDescriptionAttribute)
                    {
                        return ((TestDescriptionAttribute)desc).Description;
                    }
                }
                return attributes[0].Description;
            }

            return value.ToString();
        }

        public static string GetEnumTestOSDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return value.ToString();
            }
 
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    TestDescriptionAttribute testOS = desc as TestDescriptionAttribute;
                    // Only a TestDescriptionAttribute with a non-empty OperationgSystemValue
                    // qualifies; otherwise the first description, or the member name, is returned.
                    if (testOS != null && !string.IsNullOrEmpty(testOS.OperationgSystemValue))
                    {
                        return testOS.OperationgSystemValue;
                    }
                }
                return attributes[0].Description;
            }

            return value.ToString();
        }

        /// <summary>
        /// Get List of Description from Enum
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<string> GetEnumDescriptionValues(Type type)
        {
            var lst = new List<string>();
            foreach (var value in type.GetEnumValues())
            {
                var desc = type.GetMember(value.ToString()).First().GetCustomAttribute<DescriptionAttribute>();
                if (desc != null)
                    lst.Add(desc.Description);
                else
                    lst.Add(value.ToString());
            }

            return lst;
        }

        /// <summary>
        /// Get TestCategory from TestDescriptionAttribute enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static TestCategory GetEnumTestCategory(Enum value)
        {
            // Uses the same qualifying rule as GetEnumTestOSDescription: the category is read only
            // from a TestDescriptionAttribute whose OS value is non-empty, otherwise unknown.
            TestCategory testCategory = TestCategory.unknown;
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return testCategory;
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    TestDescriptionAttribute testOS = desc as TestDescriptionAttribute;
                    if (testOS != null && !string.IsNullOrEmpty(testOS.OperationgSystemValue))
                    {
                        return testOS.Category;
                    }
                }
                return testCategory;
            }

            return testCategory;
        }

        /// <summary>
        /// Get TestPlatform from TestDescriptionAttribute enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static TestPlatform GetEnumTestPlatform(Enum value)
        {
            // Same selection rule as GetEnumTestCategory, returning TestPlatform.unknown when no
            // attribute qualifies.
            TestPlatform testPlatform = TestPlatform.unknown;
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return testPlatform;
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    TestDescriptionAttribute testOS = desc as TestDescriptionAttribute;
                    if (testOS != null && !string.IsNullOrEmpty(testOS.OperationgSystemValue))
                    {
                        return testOS.Platform;
                    }
                }
                return testPlatform;
            }

            return testPlatform;
        }

        /// <summary>
        /// Get DisplayOrder from TestDescriptionAttribute enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetTestDescriptionDisplayOrder(Enum value)
        {
            // Returns -1 for an undefined value, a member without attributes, or one without a
            // qualifying TestDescriptionAttribute.
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return -1;
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    TestDescriptionAttribute testOS = desc as TestDescriptionAttribute;
                    if (testOS != null && !string.IsNullOrEmpty(testOS.OperationgSystemValue))
                    {
                        return testOS.DisplayOrder;
                    }
                }
                return -1;
            }

            return -1;
        }
        /// <summary>
        /// Generalises GetEnumTestDescription to any DescriptionAttribute subtype T; the first
        /// attribute of type T wins, then the first description, then the member name.
        /// </summary>
        public static string GetDescriptionFromCustomAttribute<T>(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                return value.ToString();
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                foreach (DescriptionAttribute desc in attributes)
                {
                    if (desc is T)
                    {
                        return desc.Description;
                    }
                }
                return attributes[0].Description;
            }

            return value.ToString();
        }

        #endregion

        public static string GetCatalogName(string connectionString)
        {
            var catalogname = string.Empty;
            // Segments are tested as written, so a space after the semicolon or around the equals
            // sign stops a match: ";Initial Catalog=Apps" gives "Apps", "; Initial Catalog = Apps"
            // gives empty.
            var splitconnectionString = connectionString.Split(';');
            foreach (string s in splitconnectionString)
            {
                if (s.StartsWith("Initial catalog=", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Everything after the first '=' in the segment is returned, including any
                    // trailing spaces.
                    var startpos = s.IndexOf('=') + 1;
                    catalogname = s.Substring(startpos, s.Length - startpos);
                    return catalogname;
                }
            }
            return catalogname;
        }

        public static string SecureStringToString(SecureString secureString)
        {
            MethodHelper.ParamNullCheck(secureString);

            var unmanagedString = IntPtr.Zero;
            try
            {
                // The secret is copied into an unmanaged Unicode buffer; the finally block zeroes
                // and frees it even when PtrToStringUni throws.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        #region GetEnumFromDescription

        public static T GetEnumFromDescription<T>(string description, T defaultValue = default(T))
        {
            if (!string.IsNullOrEmpty(description))
            {
                var type = typeof(T);
                // Fields are checked in reflection order and only the first DescriptionAttribute
                // of each counts; the first whose description contains the text, ignoring case, is
                // parsed by name.
                foreach (var field in type.GetFields())
                {
                    var attribute = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // A partial match is enough: "package" matches a description such as "Windows
                    // Installer Package", so a short input may pick an earlier member than
                    // intended.
                    if (attribute != null && attribute.Length > 0 && attribute[0].Description.IndexOf(description, 0, StringComparison.OrdinalIgnoreCase) != -1)
                        return (T)Enum.Parse(type, field.Name);
                }
            }

            return defaultValue;
        }

        #endregion

        #region String Comparison

        public static bool StartsWith(string value, string startsWithValue)
        {
            // Case-insensitive with invariant culture; a null value throws because the method is
            // called on it.
            return value.StartsWith(startsWithValue, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region PackageType

        public static PackageType GetPackageTypeFromDescription(string description)
        {
            // Falls back to eptUnknown for null, empty or unmatched descriptions.
            return GetEnumFromDescription(description, PackageType.eptUnknown);
        }

        #endregion PackageType

        #region Host Address
        /// <summary>
        /// Retrieves the host name and the IPv4 addresses of the local machine.
        /// </summary>
        /// <param name="getDNSNameToo"></param>
        /// <returns></returns>
        public static List<string> GetMachineIPs(bool getDNSNameToo = true)
        {
            var addr = new List<string>();

            // Returns an empty list, not even the host name, when no network interface is up.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return addr;

            var host = Dns.GetHostEntry(Dns.GetHostName());
            // The DNS host name, when wanted, comes first, followed by the IPv4 addresses in
            // resolver order; IPv6 addresses are left out.
            if (getDNSNameToo && !String.IsNullOrEmpty(host.HostName))
                addr.Add(host.HostName);

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    addr.Add(ip.ToString());
                }
            }



            return addr;
        }
        #endregion

        #region EncryptString2

        public static String EncryptString2(String ToEncrypt)
        {
            // A new EncryptionUtility is created on each call; this scheme is separate from
            // EncryptString and its output is not readable by DecryptString.
            return new EncryptionUtility.EncryptionUtility().Encrypt(ToEncrypt);
        }

        /// <summary>
        /// Decrypt Password using Encryption Utility Plug-In DLL
        /// </summary>
        /// <param name="ToDecrypt"></param>
        /// <returns></returns>

        public static String DecryptString2(String ToDecrypt)
        {
            return new EncryptionUtility.EncryptionUtility().Decrypt(ToDecrypt);
        }

        #endregion

        /// <summary>
        /// Turns a value into a SQL literal: byte arrays as hex, DateTime and string quoted,
        /// anything else unquoted via ToString.
        /// </summary>
        public static string SanitizeParameter(object input)
        {
            MethodHelper.ParamNullCheck(input);

            if (input.GetType() == typeof(byte[]))
            {
                var data = (byte[])input;
                var hashBuilder = new StringBuilder(data.Length);
                // {0x1A, 0x2B} becomes "1A-2B" from BitConverter, then "0x1A2B" once the dashes
                // are removed.
                return hashBuilder.AppendFormat("0x{0}", BitConverter.ToString(data)).Replace("-", "").ToString();
            }
            else
            {
                var pathBuilder = new StringBuilder();

                if (input.GetType() == typeof(DateTime))
                {
                    // Formatted with DateFormatSupported in the current culture's calendar and
                    // wrapped in single quotes.
                    return pathBuilder.AppendFormat("'{0}'", ((DateTime)input).ToString(DateFormatSupported)).ToString();
                }
                else if (input.GetType() == typeof(string))
                {
                    var path = new StringBuilder(input.ToString());
                    // Single quotes are doubled inside the literal: it's becomes 'it''s'.
                    return pathBuilder.AppendFormat("'{0}'", path.Replace("'", "''").ToString()).ToString();
                }
                else
                {
                    var path = new StringBuilder(input.ToString());
                    // Other types use their culture-dependent ToString without quotes, so numbers
                    // and booleans are written as the current culture formats them.
                    return pathBuilder.AppendFormat("{0}", path.ToString()).ToString();
                }
            }
        }

        #region formatter

        /// <summary>
        /// Replaces each [Name] token with the string value of the data object's property of that
        /// name, public or not: "[Name]_[Ver]" with Name "App" and Ver "2" gives "App_2".
        /// </summary>
        public static string GetFormattedString<T>(T data, string template)
        {
            Logging.logger.InfoFormat("Renaming package with template {0}", template);

            int foundFieldPrefix = template.IndexOf("[", 0);
            // A single ']' anywhere enables the loop, even if it comes before every '['.
            var hasCompleteFields = template.IndexOf("]", 0) >= 0;

            int foundFieldPostfix = 0;
            for (; foundFieldPrefix >= 0 && hasCompleteFields; foundFieldPrefix = template.IndexOf("[", foundFieldPrefix + 1))
            {
                Logging.logger.InfoFormat("Updating template value {0}", template);

                // A '[' without a later ']' is skipped and the search goes on from the next '['.
                foundFieldPostfix = template.IndexOf("]", foundFieldPrefix);

                if (foundFieldPostfix >= 0)
                {
                    // field name which is within the square brackets
                    string fieldName = template.Substring(foundFieldPrefix + 1, foundFieldPostfix - foundFieldPrefix - 1);

                    // try to get the property
                    PropertyInfo property = data.GetType().GetProperty(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // The property must be a string or the cast throws; with no such property the
                    // bare field name replaces the token, so "[Ver]" becomes "Ver".
                    string replaceString = property != null ? (string)property.GetValue(data, null) : fieldName;

                    // replace the field with the influen value
                    template = template.Replace(string.Format("{0}{1}{2}", "[", fieldName, "]"), replaceString);
                }

                // the complete pack is named, leave
                if (foundFieldPrefix >= template.Length)
                    break;
            }

            // The loop searches the already-modified template from one past the last '[', so text
            // inserted by a replacement can itself be scanned.
            return template;
        }

        #endregion formatter

        public static void ShowASHelp(Control form, string helpLink)
        {
            // The help file path from RegistryHelper is prefixed with file:/ and the topic is
            // looked up under ASHelpLibrary/.
            string HelpFilePath = "file:/" + RegistryHelper.GetHelpFile();
            Help.ShowHelp(form, HelpFilePath, HelpNavigator.Topic, "ASHelpLibrary/" + helpLink);
        }

        public static string NormalizeApplicationGroupPath(string path)
        {
            try
            {
                // Drops everything up to and including the first backslash: "Root\Group\Sub"
                // becomes "Group\Sub", and a path without a backslash becomes empty.
                if (path.IndexOf('\\') == -1)
                    path = "";
                else
                    path = path.Remove(0, path.IndexOf('\\') + 1);

                return path;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Logging.logger.Error(ex.Message);
                return "";
            }
        }

        public static void Strip_AAC_Folders(ref string path)
        {
            // STRIP-OFF the .aac plugin folders from the source folder-name so that we don't incur a bazillion warnings later after resolving the most
            // recently imported row's Application Id.
            int aacFolderPos = path.IndexOf("\\App-VPackage", StringComparison.OrdinalIgnoreCase);
            // Markers are tried in a fixed order and matched as substrings, so a folder name that
            // only begins with a marker, such as \MsixTools, also counts as a match.
            if (aacFolderPos < 0)
                aacFolderPos = path.IndexOf("\\Msix", StringComparison.OrdinalIgnoreCase);
            if (aacFolderPos < 0)
                aacFolderPos = path.IndexOf("\\CitrixProfile", StringComparison.OrdinalIgnoreCase);
            if (aacFolderPos < 0)
                aacFolderPos = path.IndexOf("\\ThinAppPackage", StringComparison.OrdinalIgnoreCase);
            if (aacFolderPos < 0)
                aacFolderPos = path.IndexOf("\\MSIPackage", StringComparison.OrdinalIgnoreCase);
            if (aacFolderPos < 0) return;
            // Counts which of the five package folders exist side by side under the parent that
            // holds the first marker found.
            var numFoldersGware = 0;
            var absPath = path.Substring(0, aacFolderPos);
            if (Directory.Exists(absPath + "\\CitrixProfile"))
                numFoldersGware++;
            if (Directory.Exists(absPath + "\\Msix"))
                numFoldersGware++;
            if (Directory.Exists(absPath + "\\ThinAppPackage"))
                numFoldersGware++;
            if (Directory.Exists(absPath + "\\App-VPackage"))
                numFoldersGware++;
            if (Directory.Exists(absPath + "\\MSIPackage"))
                numFoldersGware++;
            // Only strip them if more than one of the package folders exists side by side.
            if (numFoldersGware > 1)
                path = absPath;
        }

        public static bool IsTestAfterImportIsEnabled()
        {
            // A missing AutoTest value counts as enabled; a stored value must be convertible by
            // Convert.ToBoolean.
            return Convert.ToBoolean(RegHelper.regUserSftISASCSImport.GetValue("AutoTest", true));
        }

        #region XElement attrvalues handling

        public static string GetAttributeValue(IEnumerable<XAttribute> attributes, string localName)
        {
            // A null collection gives an empty string, but no matching attribute gives null from
            // FirstOrDefault.
            if (attributes == null)
            {
                return string.Empty;
            }

            return attributes
                .Where(l => l.Name.LocalName.CompareCaseInsensitive(localName))
                .Select(v => v.Value)
                .FirstOrDefault();
        }

        #endregion

        public static bool IsDevOrBuildEnvironment()
        {
            // A substring test on the registry product location; any path containing
            // AdminStudio\Current counts as a development or build setup.
            return RegistryHelper.GetProductLocation().Contains(@"AdminStudio\Current");
        }

        public static string GetProgramFiles()
        {
            // Returns the 32-bit Program Files folder on 64-bit Windows and the only Program Files
            // folder otherwise.
            var value = (Environment.Is64BitOperatingSystem)
                ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            return value;
        }

        #region UncTransportProtocol support
               
        /// <summary>
        /// Returns the enum value whose name matches the given string, ignoring case; otherwise the default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetEnumFromString<T>(string value, T defaultValue) where T : struct, IConvertible
        {
            // The struct and IConvertible constraints still allow non-enum types, so the enum
            // requirement is checked at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            foreach (T property in Enum.GetValues(typeof(T)))
            {
                // Compares lower-cased member names with the trimmed input: " Http " matches a
                // member named HTTP; a null value throws.
                if (property.ToString().ToLower().Equals(value.Trim().ToLower()))
                    return property;
            }

            return defaultValue;
        }

        public static int PathGetSoftRepCatalog(string srPath, string user, string password, ref string catalog)
        {
            ImpersonateUser iu = null;
            // A nonzero result is a Win32 error; catalog is then left as passed in.
            int result = ImpersonateIfRequired(ref iu, srPath, user, password);
            if (result == 0)
            {
                INIHelper iniHelper = new INIHelper(Path.Combine(srPath, "ASSoftRep.ini"));
                catalog = iniHelper.IniReadValue("Catalog", "Name", "");
            }
            // Only the local-path branch of ImpersonateIfRequired creates an ImpersonateUser, so
            // UNC paths have nothing to undo here.
            if (iu != null)
                iu.UndoImpersonation();

            return result;
        }

        public static int PathSetSoftRepCatalog(string srPath, string user, string password, ref string catalog)
        {
            ImpersonateUser iu = null;
            int result = ImpersonateIfRequired(ref iu, srPath, user, password);
            if (result == 0)
            {
                // Writing is attempted only after the folder has been created if needed and a
                // probe file could be written and deleted.
                result = VerifyLocation(srPath);
                if (result == 0)
                {
                    INIHelper iniHelper = new INIHelper(Path.Combine(srPath, "ASSoftRep.ini"));
                    // The catalog name is stored under [Catalog] Name in ASSoftRep.ini inside the
                    // repository folder.
                    iniHelper.IniWriteValue("Catalog", "Name", catalog);
                }
            }

            if (iu != null)
                iu.UndoImpersonation();

            return result;
        }

        public static int ImpersonateIfRequired(ref ImpersonateUser iu, 
                                                string srPath, 
                                                string domainUser,
                                                string password)
        {
            int result = 0;

            try
            {
                // A relative or malformed path makes the Uri constructor throw, which the catch
                // turns into ERROR_FUNCTION_FAILED.
                Uri pathUri = new Uri(srPath);
                if (pathUri.IsUnc)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(srPath);
                    WNetConnection.NETRESOURCE netResourse = new WNetConnection.NETRESOURCE();
                    netResourse.dwType = WNetConnection.RESOURCETYPE_DISK;
                    netResourse.lpRemoteName = dirInfo.Root.ToString(); // \\Machine\Share
                    // Connects to the share root with the combined user string as given; iu stays
                    // null in this branch.
                    result = WNetUseConnection(IntPtr.Zero, netResourse, password, domainUser, 0, null, null, null);
                    // A credential conflict is treated as success so that an existing connection
                    // to the share can be reused.
                    if (result == ErrorCodes.ERROR_SESSION_CREDENTIAL_CONFLICT) // already connected with other credentials
                        result = 0;
                }
                else
                {
                    string domain = string.Empty, user = string.Empty;
                    GetDomainUser(domainUser, ref domain, ref user);

                    // The local branch splits the account with GetDomainUser; iu is returned even
                    // if Impersonate fails so the caller can undo it.
                    iu = new ImpersonateUser(user, password, domain);
                    result = iu.Impersonate();
                }
            }
            catch
            {
                result = ErrorCodes.ERROR_FUNCTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Converts local path to UNC Path
        /// This should be called after impersonation
        /// </summary>
        /// <param name="path">Path to be converted</param>
        /// <returns>0 if success or win32 error</returns>
        public static int GetUNCPath(ref string path)
        {
            Uri pathUri = new Uri(path);
            if (!pathUri.IsUnc)
            {
                IntPtr lpBuffer = IntPtr.Zero;
                int lpBufferSize = 0;
                // The first call passes a zero size so the API reports the needed size in
                // lpBufferSize; any result other than ERROR_MORE_DATA is returned, including
                // errors for unmapped drives.
                int nRetVal = WNetGetUniversalName(path, 
                                                   1, 
                                                   (IntPtr)IntPtr.Size,
                                                   ref lpBufferSize);
                if (nRetVal != ErrorCodes.ERROR_MORE_DATA) // more data
                    return nRetVal;

                lpBuffer = Marshal.AllocCoTaskMem(lpBufferSize);
                nRetVal = WNetGetUniversalName(path, 
                                               1,
                                               lpBuffer, ref lpBufferSize);
                if (nRetVal != 0)
                    return nRetVal;

                // The buffer holds a leading pointer followed by the text; reading starts after
                // that pointer and is cut at the first null character.
                path = Marshal.PtrToStringAuto(new System.IntPtr(lpBuffer.ToInt64() + IntPtr.Size), (lpBufferSize - IntPtr.Size) / sizeof(char));
                path = path.Substring(0, path.IndexOf('\0'));
                Marshal.FreeCoTaskMem(lpBuffer);
            }

            // A path that is already UNC is left unchanged and reported as success.
            return 0;
        }

        /// <summary>
        /// Separates Domain and User from combined string
        /// </summary>
        /// <param name="domainUser">String containing "domain\user" or "user"</param>
        /// <param name="domain">Return value for domain</param>
        /// <param name="user">Return value for user</param>
        public static void GetDomainUser(string domainUser, ref string domain, ref string user)
        {
            domain = string.Empty;
            user = string.Empty;
            int delimeterIndex = domainUser.IndexOf('\\');
            if (delimeterIndex >= 0)
            {
                domain = domainUser.Substring(0, delimeterIndex++);
                user = domainUser.Substring(delimeterIndex, domainUser.Length - delimeterIndex);
            }
            else
            {
                delimeterIndex = domainUser.IndexOf('@');
                // An '@' at position 0 is not treated as a separator, so "@x" is kept whole as the
                // user name.
                if (delimeterIndex > 0)
                {
                    user = domainUser.Substring(0, delimeterIndex++);
                    domain = domainUser.Substring(delimeterIndex, domainUser.Length - delimeterIndex);
                }
                else
                {
                    user = domainUser;
                }
            }
            
            if (string.IsNullOrWhiteSpace(domain))
                domain = ".";
        }

        /// <summary>
        /// Verifies the path exists where catalog name is stored
        /// </summary>
        /// <param name="srPath">The path to be verified e.g., \\Machine\Share\SrSoft</param>
        /// <returns>Result of verification</returns>
        public static int VerifyLocation(string srPath)
        {
            try
            {
                // Creates the folder when it is missing, so verification can change the file
                // system even before the write test.
                if (!Directory.Exists(srPath))
                    Directory.CreateDirectory(srPath);

                //Test for write persmission
                string testFile = Path.Combine(srPath, "ACL.Text");

                // The probe file is written and deleted to prove write access; any failure, not
                // only a permission error, is reported as ERROR_ACCESS_DENIED.
                StreamWriter sw = new StreamWriter(testFile);
                sw.WriteLine(DateTime.Now);
                sw.Close();
                File.Delete(testFile);
            }
            catch
            {
                return ErrorCodes.ERROR_ACCESS_DENIED; // access denied
            }
            return 0;
        }
        #endregion

        #region Query string
        public static string GetEncodedUrlQuery(NameValueCollection collection)
            {
            // Keys whose joined value is blank are skipped; each value of a remaining key becomes
            // its own pair: a = 1, 2 and b = " " give "a=1&a=2".
            string query = string.Join("&",
                collection.AllKeys
                    .Where(key => !string.IsNullOrWhiteSpace(collection[key]))
                    .Select(
                        key =>
                            string.Join("&",
                                collection.GetValues(key)
                                    .Select(val => string.Format("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(val))))));

            // The joined query above is returned.
            return query;
        }

        public static NameValueCollection GetParsedQueryString(string baseUri)
        {
            // Decodes the whole string as a query; keys and values are URL-decoded into the
            // returned collection.
            return HttpUtility.ParseQueryString(baseUri);
        }
        #endregion
    }
}
