/*
 * Import settings: which tests to run, whether binary data and custom tables are imported, whether
 * a fatal error aborts the import, what extra information is extracted, and which tables to
 * ignore.
 */
using System.Collections.Generic;

namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Import Options.
    /// </summary>
    public class ImportOptions
    {
        public bool RunValidationTest { get; set; }
        public bool RunConflictTest { get; set; }
        public bool RunPackageExpertTest { get; set; }

        public bool ImportBinaryData { get; set; }
        public bool ImportCustomTables { get; set; }
        public bool AbortOnFatalError { get; set; }

        public bool ExtractFileDependencies { get; set; }
        public bool ExtractInstallScriptHeaderInfo { get; set; }

        /// <summary>
        /// Tables to ignore are keyed by string; the property has no initializer, so it stays null
        /// until a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, string> IgnoreTableList { get; set; }
    }
}
