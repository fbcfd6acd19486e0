/*
 * Defines the setting-condition templates for custom requirements, with one subclass for each kind
 * of setting probed: file system, IIS metabase, registry key or value, script, SQL, WQL and XPath.
 * Each subclass constructor tags the instance with its SettingType after the base constructor has
 * already set ConditionType to Setting, so a freshly built object carries both tags without the
 * caller setting either. The shared base CustomRequirementCondition declares no members, so code
 * holding that type must cast before it can reach any field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AdminStudio.Utilities
{
    public abstract class CustomRequirementCondition
    {
        protected CustomRequirementCondition()
        {
        }
    }

    /// <summary>
    /// ConditionType is declared here and again on the expression template rather than on the
    /// shared base, so each branch owns its own copy of the property.
    /// </summary>
    public class CustomRequirementSettingTemplate : CustomRequirementCondition
    {
        public CustomRequirementSettingTemplate()
        {
            ConditionType = ConditionType.Setting;
        }

        #region Properties

        public ConditionType ConditionType { get; set; }
        public SettingType SettingType { get; set; }
        public string LogicalName { get; set; }

        #endregion
    }

    public class FileRequirementTemplate : CustomRequirementSettingTemplate
    {
        public FileRequirementTemplate()
        {
            SettingType = SettingType.FileSystem;
        }

        #region Properties

        public FileSystemTypes FileSystemType { get; set; }
        public string Path { get; set; }
        public string FileOrFolderName { get; set; }
        public bool IncludeSubFolders { get; set; }
        public bool AssociatedWith64BitApplication { get; set; }

        #endregion
    }

    public class IISRequirementTemplate : CustomRequirementSettingTemplate
    {
        public IISRequirementTemplate()
        {
            SettingType = SettingType.IISMetabase;
        }

        #region Properties

        public string MetabasePath { get; set; }
        public string PropertyID { get; set; }

        public DataType DataType { get; set; }

        #endregion
    }

    /// <summary>
    /// Abstract and without a constructor of its own, so setting SettingType is left to the key and
    /// value subclasses below.
    /// </summary>
    public abstract class RegistryTemplate : CustomRequirementSettingTemplate
    {
        #region Properties

        public string Hive { get; set; }
        public string Key { get; set; }
        public bool AssociatedWith64BitApplication { get; set; }

        #endregion
    }

    public class RegistryKeyRequirementTemplate : RegistryTemplate
    {
        public RegistryKeyRequirementTemplate()
        {
            SettingType = SettingType.Registrykey;
        }
    }

    public class RegistryValueRequirementTemplate : RegistryTemplate
    {
        public RegistryValueRequirementTemplate()
        {
            SettingType = SettingType.Registryvalue;
        }

        #region Properties

        public string Value { get; set; }
        public DataType DataType { get; set; }

        #endregion
    }

    public class ScriptRequirementTemplate : CustomRequirementSettingTemplate
    {
        public ScriptRequirementTemplate()
        {
            SettingType = SettingType.Script;
        }

        #region Properties

        public ScriptType ScriptType { get; set; }
        public string ScriptContent { get; set; }
        public bool RunScriptUsingLoggedOnUserCredentials { get; set; }
        public bool Use32BitScripringOn64BitDevice { get; set; }
        public DataType DataType { get; set; }

        #endregion
    }

    public class SqlRequirementTemplate : CustomRequirementSettingTemplate
    {
        public SqlRequirementTemplate()
        {
            SettingType = SettingType.SqlQuery;
        }

        #region Properties

        /// <summary>
        /// DefaultInstance, AllInstances and InstanceName are independent fields, and nothing in
        /// this class keeps them consistent with one another.
        /// </summary>
        public bool DefaultInstance { get; set; }
        public bool AllInstances { get; set; }
        public string InstanceName { get; set; }
        public string Database_ { get; set; }
        public string Column_ { get; set; }
        public string SqlStatement { get; set; }
        public DataType DataType { get; set; }

        #endregion
    }

    public class WQLRequirementTemplate : CustomRequirementSettingTemplate
    {
        public WQLRequirementTemplate()
        {
            SettingType = SettingType.WqlQuery;
        }

        #region Properties

        public string NameSpace { get; set; }
        public string Class_ { get; set; }
        public string Property_ { get; set; }
        public string WhereClause { get; set; }
        public DataType DataType { get; set; }

        #endregion
    }

    public class XPathRequirementTemplate : CustomRequirementSettingTemplate
    {
        public XPathRequirementTemplate()
        {
            SettingType = SettingType.XPathQuery;

            // Starts empty, not null, so namespace prefixes can be registered right away.
            NameSpaces = new Dictionary<string, string>();
        }

        #region Properties

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string XPathQuery { get; set; }
        public bool IncludeSubFolders { get; set; }
        public bool AssociatedWith64BitApplication { get; set; }

        /// <summary>
        /// XmlSerializer cannot handle IDictionary members, so this keeps the namespace map out of
        /// XML serialization; after a round trip through that serializer it holds only what the
        /// constructor made, an empty dictionary.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, string> NameSpaces { get; set; }

        public DataType DataType { get; set; }

        #endregion
    }
}
