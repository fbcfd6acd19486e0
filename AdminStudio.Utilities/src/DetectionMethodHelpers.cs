/*
 * Property bags that describe one detection method. A base class carries the shared ID, detection
 * type, exists-only flag, comparison value, connector and operator. Four subclasses add the fields
 * for MSI product, registry, file system and script checks. None of them holds logic, and
 * Microsoft.Win32 is imported only for the RegistryHive type.
 */
using System;

using Microsoft.Win32;

namespace AdminStudio.Utilities
{
    public class DetectionMethodHelper
    {
        public Int32 Id { get; set; }

        public DetectionTypes DetectionType { get; set; }

        public Boolean CheckExistsOnly { get; set; }

        public String Value { get; set; }

        public ConnectorOperator Connector { get; set; }

        public ASExpressionOperator Operator { get; set; }
    }

    /// <summary>
    /// Adds the MSI product code and which MSI property is compared.
    /// </summary>
    public class MsiDetectionMethodHelper : DetectionMethodHelper
    {
        public String MsiProductCode { get; set; }

        public MsiProperties MsiProperty { get; set; }
    }

    /// <summary>
    /// Registry target: hive, key, value name, value type and data type, with flags for the 64-bit
    /// view and for using the key's default value.
    /// </summary>
    public class RegistryDetectionMethodHelper : DetectionMethodHelper
    {
        public String RegistryKey{ get; set; }

        public RegistryValueTypes RegistryValueType { get; set; }

        public RegistryHive RegistryHive { get; set; }

        public String RegistryValueName { get; set; }

        public String DataType { get; set; }

        public Boolean Is64BitKey { get; set; }

        public Boolean UseDefaultKeyValue { get; set; }
    }

    /// <summary>
    /// File system target: the entry's type, name, path and the property compared, plus a flag for
    /// the 64-bit location.
    /// </summary>
    public class FileDetectionMethodHelper : DetectionMethodHelper
    {
        public FileSystemTypes FileSystemType { get; set; }

        public String FileSystemName { get; set; }

        public String FileSystemPath { get; set; }

        public FileSystemProperties FileSystemProperty { get; set; }

        public Boolean Is64BitFile { get; set; }
    }

    /// <summary>
    /// Script check: the script's type and text, and whether it runs as 32-bit.
    /// </summary>
    public class ScriptDetectionMethodHelper : DetectionMethodHelper
    {
        public ScriptType ScriptType { get; set; }

        public String ScriptContent { get; set; }

        public Boolean RunScriptAs32Bit { get; set; }
    }
}
