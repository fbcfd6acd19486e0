/*
 * Persists one condition of an SCCM detection method in a single flat row: a file-system,
 * registry, Windows Installer or script check, where DetectionType decides which fields matter.
 * Two static helpers translate between .NET RegistryHive values and the Configuration Manager
 * RegistryRootKey enum, and fall back to LocalMachine for anything unmapped. Two ToString
 * overloads render the clause, one as a compact single line and one as a labelled multi-line
 * block. Both pick their fields from DetectionType and CheckForExistenceOnly, and both throw
 * ArgumentOutOfRangeException for an unlisted type. Clauses link to detection methods through an
 * XPO association.
 */
using System;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.Win32;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using System.Text;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Allowed values for ASCMDetectionClause LIST
    /// </summary>
    public class ASCMDetectionClause : XPObject
    {
        #region Public Static Methods

        /// <summary>
        /// Five hives map one-to-one. Any other RegistryHive value, such as PerformanceData,
        /// becomes LocalMachine, so a round trip through ToWin32Hive does not restore it.
        /// </summary>
        public static RegistryRootKey ToSCCMHive(RegistryHive sourceHive)
        {
            switch (sourceHive)
            {
                case Microsoft.Win32.RegistryHive.ClassesRoot:
                    return RegistryRootKey.ClassesRoot;
                case Microsoft.Win32.RegistryHive.CurrentConfig:
                    return RegistryRootKey.CurrentConfig;
                case Microsoft.Win32.RegistryHive.CurrentUser:
                    return RegistryRootKey.CurrentUser;
                case Microsoft.Win32.RegistryHive.LocalMachine:
                    return RegistryRootKey.LocalMachine;
                case Microsoft.Win32.RegistryHive.Users:
                    return RegistryRootKey.Users;
                default:
                    return RegistryRootKey.LocalMachine;
            }
        }

        /// <summary>
        /// This is the inverse of ToSCCMHive. Any RegistryRootKey value outside the five listed
        /// also becomes LocalMachine.
        /// </summary>
        public static RegistryHive ToWin32Hive(RegistryRootKey rootKey)
        {
            switch (rootKey)
            {
                case RegistryRootKey.ClassesRoot:
                    return Microsoft.Win32.RegistryHive.ClassesRoot;
                case RegistryRootKey.CurrentConfig:
                    return Microsoft.Win32.RegistryHive.CurrentConfig;
                case RegistryRootKey.CurrentUser:
                    return Microsoft.Win32.RegistryHive.CurrentUser;
                case RegistryRootKey.LocalMachine:
                    return Microsoft.Win32.RegistryHive.LocalMachine;
                case RegistryRootKey.Users:
                    return Microsoft.Win32.RegistryHive.Users;
                default:
                    return Microsoft.Win32.RegistryHive.LocalMachine;
            }
        }

        #endregion

        #region Object Methods
        /// <summary>
        /// Builds the compact one-line form. Existence-only clauses end in "Exists"; comparisons
        /// end in a bracketed property, operator and value.
        /// </summary>
        public override string ToString()
        {
            DetectionTypes detectionTypeSelected = DetectionType;

            switch (detectionTypeSelected)
            {
                case DetectionTypes.FileSystem:
                    // A path that is its own root already ends in a separator. For example, path
                    // "C:\" and name "a.exe" give "C:\a.exe", while path "C:\App" gives
                    // "C:\App\a.exe".
                    bool root = System.IO.Path.GetPathRoot(FileSystemPath) == FileSystemPath;
                    if (!CheckForExistenceOnly)
                    {
                        if (!root)
                        {
                            return string.Format("{0}\\{1} [{2} {3} {4}]", FileSystemPath, FileSystemName,
                                FileSystemProperty, Operator, Value);
                        }
                        return string.Format("{0}{1} [{2} {3} {4}]", FileSystemPath, FileSystemName,
                            FileSystemProperty, Operator, Value);
                    }
                    if (!root)
                    {
                        return string.Format("{0}\\{1} Exists", FileSystemPath, FileSystemName);
                    }
                    return string.Format("{0}{1} Exists", FileSystemPath, FileSystemName);
                case DetectionTypes.Registry:
                    if (!CheckForExistenceOnly)
                    {
                        // The hive is printed by enum name, for example
                        // "LocalMachine\Software\Vendor\Version" followed by the bracketed type,
                        // operator and value.
                        return string.Format("{0}\\{1}\\{2} [{3} {4} {5}]", RegistryHive, RegistryKey, RegistryValue, RegistryValueType, Operator, Value);
                    }
                    return string.Format("{0}\\{1}\\{2} Exists", RegistryHive, RegistryKey, RegistryValue);
                case DetectionTypes.WindowsInstaller:
                    if (!CheckForExistenceOnly)
                    {
                        // In comparison mode the product code must exist and the chosen MSI
                        // property must also satisfy the operator and value.
                        return string.Format("MSI ProductCode {0} Exists AND [{1} {2} {3}]", MsiProductCode, MsiProperty, Operator, Value);
                    }
                    return string.Format("MSI ProductCode {0} Exists", MsiProductCode);
                case DetectionTypes.Script:
                    // Only the script type is shown; the script content is never rendered.
                    return string.Format("Script Type - {0}", ScriptType);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Return detection method in the an easier to read format than ToString( )
        /// </summary>
        public string ToString(bool unused)
        {
            // The bool parameter only selects this overload and is never read. In the output, each
            // label is followed by a newline, the value, and two newlines.
            DetectionTypes detectionTypeSelected = DetectionType;

            switch (detectionTypeSelected)
            {
                case DetectionTypes.FileSystem:
                    if (CheckForExistenceOnly)
                    {
                        // Here {0} is Environment.NewLine, which is reused for every line break in
                        // the block.
                        return string.Format("File or Folder Path:{0}{1}{0}{0}File or Folder Name:{0}{2}{0}{0}Should Exist{0}{0}", Environment.NewLine, FileSystemPath, FileSystemName);
                    }
                    return string.Format("File or Folder Path:{0}{1}{0}{0}File or Folder Name:{0}{2}{0}{0}File or Folder System Property:{0}{3}{0}{0}Operator:{0}{4}{0}{0}Value:{0}{5}{0}{0}", Environment.NewLine, FileSystemPath, FileSystemName, FileSystemProperty, Operator, Value);

                case DetectionTypes.Registry:
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("Registry Hive:{0}{1}{0}{0}Registry Key:{0}{2}{0}{0}", Environment.NewLine, RegistryHive, RegistryKey));
                    // The Registry Value line is left out when RegistryValue is null or empty, as
                    // in key-only checks.
                    if (!String.IsNullOrEmpty(RegistryValue))
                    {
                        sb.Append(string.Format("Registry Value:{0}{1}{0}{0}", Environment.NewLine, RegistryValue));
                    }

                    if (CheckForExistenceOnly)
                    {
                        // Unlike the file-system form, this marker is written after an extra
                        // newline and uses a lowercase "exist".
                        sb.Append(Environment.NewLine + "Should exist");
                    }
                    else
                    {
                        sb.Append(string.Format("Registry Value Type:{0}{1}{0}{0}Operator:{0}{2}{0}{0}Value:{0}{3}{0}{0}", Environment.NewLine, RegistryValueType, Operator, Value));
                    }

                    return sb.ToString();

                case DetectionTypes.WindowsInstaller:
                    if (!CheckForExistenceOnly)
                    {
                        return string.Format("MSI ProductCode:{0}{1}{0}{0}MSI Property:{0}{2}{0}{0}Operator:{0}{3}{0}{0}Value:{0}{4}{0}{0}", Environment.NewLine, MsiProductCode, MsiProperty, Operator, Value);
                    }
                    // The existence-only MSI form shows just the product code, with no "exists"
                    // marker.
                    return string.Format("MSI ProductCode:{0}{1}{0}{0}", Environment.NewLine, MsiProductCode);

                case DetectionTypes.Script:
                    return string.Format("Script Type:{0}{1}{0}{0}", Environment.NewLine, ScriptType);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Constructor
        public ASCMDetectionClause(Session session) : base(session) { }

        /// <summary>
        /// The parameterless form binds the clause to XPO's default session.
        /// </summary>
        public ASCMDetectionClause() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        #endregion

        #region Persistent Properties
        /// <summary>
        /// DetectionType decides which of the following fields both ToString forms read. For
        /// example, a Registry clause ignores the file-system and MSI fields.
        /// </summary>
        private DetectionTypes fDetectionType;
        public DetectionTypes DetectionType
        {
            get { return fDetectionType; }
            set { SetPropertyValue<DetectionTypes>("DetectionType", ref fDetectionType, value); }
        }

        private FileSystemTypes fFileSystemType;
        public FileSystemTypes FileSystemType
        {
            get { return fFileSystemType; }
            set { SetPropertyValue<FileSystemTypes>("FileSystemType", ref fFileSystemType, value); }
        }

        /// <summary>
        /// Size(255) limits each of these string columns to 255 characters.
        /// </summary>
        private string fFileSystemPath;
        [Size(255)]
        public string FileSystemPath
        {
            get { return fFileSystemPath; }
            set { SetPropertyValue<string>("FileSystemPath", ref fFileSystemPath, value); }
        }

        private string fFileSystemName;
        [Size(255)]
        public string FileSystemName
        {
            get { return fFileSystemName; }
            set { SetPropertyValue<string>("FileSystemName", ref fFileSystemName, value); }
        }

        private FileSystemProperties fFileSystemProperty;
        public FileSystemProperties FileSystemProperty
        {
            get { return fFileSystemProperty; }
            set { SetPropertyValue<FileSystemProperties>("FileSystemProperty", ref fFileSystemProperty, value); }
        }

        private RegistryRootKey fRegistryHive;
        public RegistryRootKey RegistryHive
        {
            get { return fRegistryHive; }
            set { SetPropertyValue<RegistryRootKey>("RegistryHive", ref fRegistryHive, value); }
        }

        private string fRegistryKey;
        [Size(255)]
        public string RegistryKey
        {
            get { return fRegistryKey; }
            set { SetPropertyValue<string>("RegistryKey", ref fRegistryKey, value); }
        }


        private string fRegistryValue;
        [Size(255)]
        public string RegistryValue
        {
            get { return fRegistryValue; }
            set { SetPropertyValue<string>("RegistryValue", ref fRegistryValue, value); }
        }


        private bool fUseDefaultKeyValue;
        public bool UseDefaultKeyValue
        {
            get { return fUseDefaultKeyValue; }
            set { SetPropertyValue<bool>("UseDefaultKeyValue", ref fUseDefaultKeyValue, value); }
        }

        private bool fAssociatedWith32BitAppOn64Bit;
        public bool AssociatedWith32BitAppOn64Bit
        {
            get { return fAssociatedWith32BitAppOn64Bit; }
            set { SetPropertyValue<bool>("AssociatedWith32BitAppOn64Bit", ref fAssociatedWith32BitAppOn64Bit, value); }
        }

        private RegistryValueTypes fRegistryValueType;
        public RegistryValueTypes RegistryValueType
        {
            get { return fRegistryValueType; }
            set { SetPropertyValue<RegistryValueTypes>("RegistryValueType", ref fRegistryValueType, value); }
        }

        private string fMsiProductCode;
        [Size(255)]
        public string MsiProductCode
        {
            get { return fMsiProductCode; }
            set { SetPropertyValue<string>("MsiProductCode", ref fMsiProductCode, value); }
        }

        private MsiProperties fMsiProperty;
        public MsiProperties MsiProperty
        {
            get { return fMsiProperty; }
            set { SetPropertyValue<MsiProperties>("MsiProperty", ref fMsiProperty, value); }
        }

        /// <summary>
        /// When true, both ToString forms ignore Operator, Value, FileSystemProperty,
        /// RegistryValueType and MsiProperty.
        /// </summary>
        private bool fCheckForExistenceOnly;
        public bool CheckForExistenceOnly
        {
            get { return fCheckForExistenceOnly; }
            set { SetPropertyValue<bool>("CheckForExistenceOnly", ref fCheckForExistenceOnly, value); }
        }

        private ASExpressionOperator fOperator;
        public ASExpressionOperator Operator
        {
            get { return fOperator; }
            set { SetPropertyValue<ASExpressionOperator>("Operator", ref fOperator, value); }
        }

        private string fValue;
        [Size(255)]
        public string Value
        {
            get { return fValue; }
            set { SetPropertyValue<string>("Value", ref fValue, value); }
        }


        private ScriptType fScriptType;
        public ScriptType ScriptType
        {
            get { return fScriptType; }
            set { SetPropertyValue<ScriptType>("ScriptType", ref fScriptType, value); }
        }

        private string fScriptContent;
        /// <summary>
        /// Size(-1) maps to an unlimited-length column in XPO, so script bodies longer than 255
        /// characters fit.
        /// </summary>
        [Size(-1)]
        public string ScriptContent
        {
            get { return fScriptContent; }
            set { SetPropertyValue<string>("ScriptContent", ref fScriptContent, value); }
        }

        private string fDataType;
        /// <summary>
        /// This column is limited to 20 characters.
        /// </summary>
        [Size(20)]
        public string DataType
        {
            get { return fDataType; }
            set { SetPropertyValue<string>("DataType", ref fDataType, value); }
        }

        private bool fRunScriptAs32Bit;
        public bool RunScriptAs32Bit
        {
            get { return fRunScriptAs32Bit; }
            set { SetPropertyValue<bool>("RunScriptAs32Bit", ref fRunScriptAs32Bit, value); }
        }

        #endregion

        #region Association Lists
        /// <summary>
        /// The link to detection methods is managed by XPO and loaded lazily from the matching
        /// association on ASCMDetectionMethod.
        /// </summary>
        [Association("ASCMDetectionMethodReferencesASCMDetectionClause", typeof(ASCMDetectionMethod))]
        public XPCollection<ASCMDetectionMethod> ASCMDetectionMethods
        {
            get { return GetCollection<ASCMDetectionMethod>("ASCMDetectionMethods"); }
        }

        #endregion

    }
}
