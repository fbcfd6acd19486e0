/*
 * Reads AdminStudio settings from a few registry keys exposed by RegHelper and returns each value
 * as a string, which is empty when the value is absent. The temp location is cached in a static
 * field: it is read once, falls back to the system temp path, and is updated by SetTempLocation.
 */
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.Provider.Reg;
using Microsoft.Win32;
using System.IO;

namespace AdminStudio.Utilities
{

    public class RegistryHelper
    {
        #region private members
        /// <summary>
        /// Cached temp path, empty until GetTempLocation or SetTempLocation fills it.
        /// </summary>
        static string _tempLocation;

        #endregion

        public static string GetProductLocation()
        {
            return ASKeyValue("Product Location");
        }

        public static string GetCommonLocation()
        {
            return ASKeyValue("Common Location");
        }

        public static string GetSharedLocation()
        {
            return ASKeyValue("Shared Location");
        }

        public static string GetTempLocation(bool isMandateRead = false)
        {
            // Re-reads when the cache is empty or isMandateRead is set; otherwise it returns the
            // cached path without touching the registry.
            if (string.IsNullOrEmpty(_tempLocation) | isMandateRead)
            {
                _tempLocation = ASKeyValue("Temp Location");
                if (string.IsNullOrEmpty(_tempLocation))
                {
                    // The fallback is cached but not written to the registry, so a later forced
                    // read picks up a registry value if one has appeared.
                    _tempLocation = Path.GetTempPath();
                }
            }

            return _tempLocation;
        }

        public static void DeleteTempLocation()
        {
            // Only the registry value is removed; the cached path stays, so GetTempLocation keeps
            // returning it until it is called with isMandateRead.
            if (!string.IsNullOrEmpty(_tempLocation))
            {
                DeleteKeyValueOrDefault(RegHelper.regMachineSftISASxx, "Temp Location");
            }
        }

        public static void SetTempLocation(string location)
        {
            // Registry.SetValue creates the key if it is missing; the cache changes only after the
            // write returns.
            Registry.SetValue(RegHelper.regMachineSftISASxx.Name, "Temp Location", location);
            _tempLocation = location;
        }

        public static string GetHelpFile()
        {
            return ASKeyValue("HelpFile");
        }

        public static string GetConflictSolverLocation()
        {
            return CSValue("Product Location");
        }
        public static string GetFIDSearchRowLimit()
        {
            return ASKeyValue("FIDSearchLimit");
        }

        public static string GetMsiCubFileLocation()
        {
            return ASValidationKeyValue("CubFile");
        }

        public static string GetMsmCubFileLocation()
        {
            return ASValidationKeyValue("CubFile");
        }

        public static string GetCubLogFileLocation()
        {
            return ASValidationKeyValue("CubLogFile");
        }

        public static string GetConflictSolverSupportLocation()
        {
            if (GeneralUtilities.IsDevOrBuildEnvironment())
            {
                // In dev or build trees, the support folder sits beside the product folder:
                // C:\Build\CS gives C:\Build\support, with DirectoryInfo resolving the "..".
                return new DirectoryInfo(Path.Combine(GetConflictSolverLocation(), @"..\support")).FullName;
            }

            return Path.Combine(GetConflictSolverLocation(), "Support");
        }

        static string CSValue(string key)
        {
            return GetKeyValueOrDefault(RegHelper.regMachineSftISASCSxxMain, key);
        }

        static string ASKeyValue(string key)
        {
            return GetKeyValueOrDefault(RegHelper.regMachineSftISASxx, key);
        }

        static string ASValidationKeyValue(string key)
        {
            return GetKeyValueOrDefault(RegHelper.regMachineSftISASCSValidation, key);
        }

        static string GetKeyValueOrDefault(RegistryStandIn.RegistryStoreKey regKey, string keyName)
        {
            // A null result becomes an empty string, so these getters never return null.
            return (regKey.GetValue(keyName) ?? string.Empty).ToString();
        }

        static void DeleteKeyValueOrDefault(RegistryStandIn.RegistryStoreKey regKey, string keyName)
        {
            if (regKey == null)
                return;

            // A missing value is ignored rather than thrown on.
            regKey.DeleteValue(keyName, false);
        }
    }
}
