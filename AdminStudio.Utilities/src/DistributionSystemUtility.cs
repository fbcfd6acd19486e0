using AdminStudio.Logger;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace AdminStudio.Utilities
{
    /// <summary>
    ///   Represents a single setting of a custom requirement within a requirement template.
    /// </summary>
    public class CustomRequirementSettingHelper : CustomRequirementHelper
    {
        public CustomRequirementSettingHelper()
        { }

        /// <summary>
        /// Instantiate a Custom Requirement Setting Helper with an existential RuleType
        /// </summary>
        /// <param name="template">The parent template containing this setting</param>
        /// <param name="existential">Existential type requirement:
        /// True: Condition must exist
        /// False: Condition must not exist</param>
        public CustomRequirementSettingHelper(CustomRequirementTemplateHelper template, bool existential) :
            this(template, AdminStudio.Utilities.RuleType.Existential)
        {
            // Existential is set only by this constructor; other rule types leave it null.
            Existential = new ExistentialRequirementHelper()
            {
                ConditionMustExist = existential
            };
        }

        /// <summary>
        /// Instantiate a Custom Requirement Setting Helper with a new RuleType
        /// </summary>
        /// <param name="template">The parent template containing this setting</param>
        /// <param name="ruleType">RuleType of this setting</param>
        public CustomRequirementSettingHelper(CustomRequirementTemplateHelper template, RuleType ruleType)
        {
            Template = template;
            RuleType = ruleType;
        }
        /// <summary>
        /// Instantiate a Custom Requirement Setting Helper with its value
        /// </summary>
        /// <param name="template">The parent template containing this setting</param>
        /// <param name="ruleType">RuleType of this setting</param>
        /// <param name="expOperator">Expression operation between the property and value</param>
        /// <param name="value">Value the property should be set to</param>
        public CustomRequirementSettingHelper(CustomRequirementTemplateHelper template, RuleType ruleType, ASExpressionOperator expOperator, string value) :
            this(template, ruleType)
        {
            // Operator and Value are inherited from CustomRequirementHelper.
            Operator = expOperator;
            Value = value;
        }

        /// <summary>
        ///  Gets or sets the rule type of this setting.
        /// </summary>
        public RuleType RuleType { get; set; }
        /// <summary>
        /// Required when instantiating an Existential requirement
        /// </summary>
        public ExistentialRequirementHelper Existential { get; set; }
    }

    /// <summary>
    /// Container class to help with the validation and association of File requirement to custom properties within the Template
    /// </summary>
    public class FileRequirementHelper : CustomRequirementSettingHelper
    {
        public FileRequirementHelper()
        {
        }

        /// <summary>
        /// Instantiate a File requirement
        /// </summary>
        /// <param name="template">The parent template containing this file requirement</param>
        /// <param name="ruleType">Rule Type of this requirement</param>
        public FileRequirementHelper(CustomRequirementTemplateHelper template, RuleType ruleType) : base(template, ruleType)
        {
        }


        /// <summary>
        /// Instantiate a file requirement specifying the custom property and the property it should be set to
        /// </summary>
        /// <param name="template">The parent template containing this file requirement</param>
        /// <param name="ruleType">Rule Type of this requirement</param>
        /// <param name="property">The file property to be checking</param>
        /// <param name="expressionOperator">The expression operator to use when checking for the condition</param>
        /// <param name="value">The value property should be set to</param>
        public FileRequirementHelper(CustomRequirementTemplateHelper template, RuleType ruleType,
            CustomRequirementProperty property, ASExpressionOperator expressionOperator, string value) :
            base(template, ruleType, expressionOperator, value)
        {
            Property = property;
        }
       
        /// <summary>
        /// The file requirement being checking
        /// </summary>
        public CustomRequirementProperty Property { get; set; }
    }

    /// <summary>
    /// Container class to help with the validation and association of File requirement permissions to custom properties within the Template
    /// </summary>
    public class FileRequirementPermissionsHelper : FileRequirementHelper
    {
        public FileRequirementPermissionsHelper() : base()
        {
            // Only the parameterless constructor starts with an empty list; the other constructor
            // stores the caller's list as given, which may be null.
            FilePermissionGroup = new List<FilePermission>();
        }

        /// <summary>
        /// Instantiate a file permission requirement specifying the custom property and the property it should be set to
        /// </summary>
        /// <param name="template">The parent template containing this file requirement</param>
        /// <param name="ruleType">Rule Type of this requirement</param>
        /// <param name="property">The file property to be checking</param>
        /// <param name="exclusive">True: Set this permission setting as exclusive
        /// False: Dont set this permission setting as exclusive</param>
        /// <param name="expressionOperator">The expression operator to use when checking for the condition</param>
        /// <param name="filePermissionGroup">The permission settings to validate on this file</param>
        public FileRequirementPermissionsHelper(CustomRequirementTemplateHelper template, RuleType ruleType, CustomRequirementProperty property, bool exclusive,
            ASExpressionOperator expressionOperator, IList<FilePermission> filePermissionGroup) : base(template, ruleType)
        {
            // The base constructor that takes a value is not used, so Value stays unset for
            // permission requirements.
            Exclusive = exclusive;
            FilePermissionGroup = filePermissionGroup;
            Property = property;
            Operator = expressionOperator;
        }

        /// <summary>
        /// Only return the file if all file permissions match the requirement
        /// </summary>
        public bool Exclusive { get; set; }

        /// <summary>
        /// One or more FilePermissions
        /// </summary>
        public IList<FilePermission> FilePermissionGroup { get; set; }
    }

    /// <summary>
    /// Container class to help with the validation and association of a File requirement Attributes to custom properties within the Template
    /// </summary>
    public class FileRequirementAttributesHelper : FileRequirementHelper
    {
        public FileRequirementAttributesHelper() : base()
        {
        }

        /// <summary>
        /// Instantiate a file attributes requirement specifying the custom property
        /// </summary>
        /// <param name="template">The parent template containing this file requirement</param>
        /// <param name="ruleType">Rule Type of this requirement</param>
        /// <param name="property">The file property to be checking</param>
        public FileRequirementAttributesHelper(CustomRequirementTemplateHelper template, RuleType ruleType, CustomRequirementProperty property) : base(template, ruleType)
        {
            Property = property;
        }
      

        /// <summary>
        /// Archived Attribute
        /// </summary>
        public FileAttributeType Archived { get; set; }

        /// <summary>
        /// Compresed Attribute
        /// </summary>
        public FileAttributeType Compressed { get; set; }

        /// <summary>
        /// Encrypted Attribute
        /// </summary>
        public FileAttributeType Encrypted { get; set; }

        /// <summary>
        /// Hidden Property
        /// </summary>
        public FileAttributeType Hidden { get; set; }

        /// <summary>
        /// ReadOnly Attribute
        /// </summary>
        public FileAttributeType ReadOnly { get; set; }

        /// <summary>
        /// System Attribute
        /// </summary>
        public FileAttributeType System { get; set; }       
    }

    /// <summary>
    /// Container class to help with the validation and association of Registry key Permission requirement to custom properties within the Template
    /// </summary>
    public class RegistryKeyPermissionsHelper : CustomRequirementSettingHelper
    {
        public RegistryKeyPermissionsHelper() : base()
        {
            // Only the parameterless constructor starts with an empty list; the other constructor
            // stores the caller's list as given.
            RegistryPermissionGroup = new List<RegistryPermission>();
        }

        /// <summary>
        /// Instantiate a registry key permission requirement
        /// </summary>
        /// <param name="template">The parent template containing this requirement</param>
        /// <param name="ruleType">Rule Type of this requirement</param>
        /// <param name="exclusive">True: Set this permission setting as exclusive
        /// False: Don't set this permission setting as exclusive</param>
        /// <param name="expressionOperator">The expression operator to use when checking for the condition</param>
        /// <param name="registryPermissionGroup">The permission settings to validate on this registry key</param>
        public RegistryKeyPermissionsHelper(CustomRequirementTemplateHelper template, RuleType ruleType, bool exclusive,
            ASExpressionOperator expressionOperator, IList<RegistryPermission> registryPermissionGroup) : base(template, ruleType)
        {
            Exclusive = exclusive;
            RegistryPermissionGroup = registryPermissionGroup;
            Operator = expressionOperator;
        }

        /// <summary>
        /// Only return the registry key if all registry permissions match the requirement
        /// </summary>
        public bool Exclusive { get; set; }

        /// <summary>
        /// One or more RegistryPermissions
        /// </summary>
        public IList<RegistryPermission> RegistryPermissionGroup { get; set; }
    }

    /// <summary>
    /// Base class for all Permission helper classes
    /// </summary>
    public abstract class PermissionBase
    {
        public string GroupName { get; set; }

        public RegistryKeyPermissionType PermissionType { get; set; }

        /// <summary>
        /// FullControl does not feed into PermissionValue in either subclass, so it does not change
        /// the mask.
        /// </summary>
        public bool FullControl { get; set; }

        public bool ReadPermission { get; set; }

        public bool WritePermission { get; set; }

        public bool DeletePermission { get; set; }

        public bool ChangePermissions { get; set; }

        public bool TakeOwnership { get; set; }

        public bool ReadPermissions { get; set; }
    }

    /// <summary>
    /// Container class to help with the validation of Registry key Permissions  under requirement to custom properties within the Template
    /// </summary>
    public class RegistryPermission: PermissionBase
    {
        public bool QueryValue { get; set; }

        public bool SetValue { get; set; }

        public bool CreateSubkeys { get; set; }

        public bool EnumerateSubKeys { get; set; }

        public bool NotifyPermission { get; set; }

        public bool CreateLink { get; set; }

        /// <summary>
        /// This is separate from the inherited ChangePermissions; only this one sets WRITE_DAC in
        /// the registry mask.
        /// </summary>
        public bool ChangePermission { get; set; }
        
        /// <summary>
        /// Returns the permission value based on selection of permissions 
        /// </summary>
        public ulong PermissionValue
        {
            get
            {
                // The selected flags are OR-ed together, so overlapping rights merge. For example,
                // Read (0x20019) with Write (0x20006) gives 0x2001F.
                ulong permissionValue = 0;
                if (WritePermission)
                    permissionValue = permissionValue | 131078; //KEY_WRITE 0x20006

                if (ReadPermission)
                    permissionValue = permissionValue | 131097; //KEY_READ 0x20019

                if (ReadPermissions)
                    permissionValue = permissionValue | 131072;//READ_CONTROL 0x20000

                if (SetValue)
                    permissionValue = permissionValue | 2; //KEY_SET_VALUE 0x0002

                if (CreateSubkeys)
                    permissionValue = permissionValue | 4; //KEY_CREATE_SUB_KEY 0x0004

                if (QueryValue)
                    permissionValue = permissionValue | 1; //KEY_QUERY_VALUE 0x0001

                if (EnumerateSubKeys)
                    permissionValue = permissionValue | 8; //KEY_ENUMERATE_SUB_KEYS 0x0008

                if (NotifyPermission)
                    permissionValue = permissionValue | 16; //KEY_NOTIFY 0x0010

                if (CreateLink)
                    permissionValue = permissionValue | 32; //KEY_CREATE_LINK 0x0020

                if (DeletePermission)
                    permissionValue = permissionValue | 65536; //DELETE 0x10000

                if (ChangePermission)
                    permissionValue = permissionValue | 262144; //WRITE_DAC 0x40000

                if (TakeOwnership)
                    permissionValue = permissionValue | 524288; //WRITE_OWNER 0x80000

                return permissionValue;
            }
        }
    }

    /// <summary>
    /// Container class to help with the validation of File Permissions under requirement to custom properties within the Template
    /// </summary>
    public class FilePermission: PermissionBase
    {
        public bool ExecutePermission { get; set; }

        public bool TraverseFolder { get; set; }

        public bool ListFolderContents { get; set; }

        public bool ReadAttributes { get; set; }

        public bool ReadExtendedAttributes { get; set; }

        public bool CreateFile { get; set; }

        public bool CreateFolder { get; set; }

        public bool WriteAttributes { get; set; }

        public bool WriteExtendedAttributes { get; set; }

        public bool DeleteSubfolders { get; set; }

        /// <summary>
        /// Returns the permission value based on selection of permissions 
        /// </summary>
        public ulong PermissionValue
        {
            get
            {
                // The selected flags are OR-ed together. For example, Read (0x20089) with Execute
                // (0x200A0) gives 0x200A9.
                ulong permissionValue = 0;
                if (WritePermission)
                    permissionValue = permissionValue | 278; //FILE_GENERIC_WRITE  0x00000116

                if (CreateFile)
                    permissionValue = permissionValue | 2; //FILE_ADD_FILE 0x00000002

                if (CreateFolder)
                    permissionValue = permissionValue | 4; //FILE_ADD_SUBDIRECTORY 0x00000004

                if (WriteAttributes)
                    permissionValue = permissionValue | 256; //FILE_WRITE_ATTRIBUTES 0x00000100

                if (WriteExtendedAttributes)
                    permissionValue = permissionValue | 16; //FILE_WRITE_EA 0x00000010
                
                if (ReadPermission)
                    permissionValue = permissionValue | 131209; //FILE_GENERIC_READ without SYNCHRONIZE 0x00020089

                if (ReadPermissions)
                    permissionValue = permissionValue | 131072;//READ_CONTROL 0x20000

                if (ListFolderContents)
                    permissionValue = permissionValue | 1; //FILE_LIST_DIRECTORY 0x00000001

                if (ReadAttributes)
                    permissionValue = permissionValue | 128; //FILE_READ_ATTRIBUTES 0x00000080

                if (ReadExtendedAttributes)
                    permissionValue = permissionValue | 8; //FILE_READ_EA 0x00000008

                if (ExecutePermission)
                    permissionValue = permissionValue | 131232; //FILE_GENERIC_EXECUTE without SYNCHRONIZE 0x000200A0

                if (TraverseFolder)
                    permissionValue = permissionValue | 32; //FILE_TRAVERSE 0x00000020

                if (DeletePermission)
                    permissionValue = permissionValue | 65536; //DELETE 0x10000

                if (DeleteSubfolders)
                    permissionValue = permissionValue | 64; //FILE_DELETE_CHILD 0x00000040

                // The file mask uses the inherited ChangePermissions, not a separate flag.
                if (ChangePermissions)
                    permissionValue = permissionValue | 262144; //WRITE_DAC 0x40000

                if (TakeOwnership)
                    permissionValue = permissionValue | 524288; //WRITE_OWNER 0x80000

                return permissionValue;
            }
        }
    }

    /// <summary>
    /// Holds the names of the tables that store the settings of a distribution system.
    /// </summary>
    public class DistributionSystemTableInfo
    {
        public DistributionSystemTableInfo(Guid pluginID)
        {
            // For example, a guid 1a2b...-... becomes "1A2B..." with no dashes, and that string
            // becomes the table suffix.
            PluginID = GetValidPluginID(pluginID);

            PropertyTable = "Property_" + PluginID;
            PropertyValueTable = "PropertyValue_" + PluginID;
            PropertyValueEnumTable = "PropertyValueEnum_" + PluginID;
            PropertyTabTable = "PropertyTab_" + PluginID;
        }

        public DistributionSystemTableInfo(Dictionary<String, String> distributionSpecificTables)
        {
            // Each of the four keys must be present, or the indexer throws KeyNotFoundException;
            // PluginID stays null on this path.
            PropertyTable = distributionSpecificTables["PropertyTable"];
            PropertyValueTable = distributionSpecificTables["PropertyValueTable"];
            PropertyValueEnumTable = distributionSpecificTables["PropertyValueEnumTable"];
            PropertyTabTable = distributionSpecificTables["PropertyTabTable"];
        }

        /// <summary>
        /// Gets or sets the distribution system plugin ID used to determine these table names. It is the upper case Guid without dashes.
        /// </summary>
        public string PluginID { get; set; }

        /// <summary>
        /// Gets or sets the PropertyTable property.
        /// </summary>
        /// <remarks>The Property Table that holds information about all the settings that configure this distribution system.</remarks>
        public string PropertyTable { get; set; }

        /// <summary>
        /// Gets or sets the PropertyValueTable property.
        /// </summary>
        public string PropertyValueTable { get; set; }

        /// <summary>
        /// Gets or sets the PropertyValueEnumTable property.
        /// </summary>
        public string PropertyValueEnumTable { get; set; }

        /// <summary>
        /// Gets or sets the PropertyTabTable property.
        ///</summary>
        public string PropertyTabTable { get; set; }


        /// <summary>
        /// Gets the valid PluginID used to get the Distribition System Information.
        /// </summary>
        /// <param name="pluginID"></param>
        /// <returns></returns>
        public static string GetValidPluginID(Guid pluginID)
        {
            // ToString uses the "D" format, so removing the dashes always leaves 32 uppercase hex
            // characters.
            return pluginID.ToString().ToUpper().Replace("-", string.Empty);
        }
    }

    public class DependencyHelper
    {
        public string GroupName { get; set; }

        public string ApplicationID { get; set; }

        public string ApplicationScopeID { get; set; }

        public string DependencyID { get; set; }

        public string DependencyScopeID { get; set; }

        public bool AutoInstall { get; set; }

        public int Priority { get; set; }

        public PackageSource Source { get; set; }

        public Int32 CatalogGroupID { get; set; }
    }


    public class DetectionMethodAppxHelper
    {
        public DetectionMethodAppxHelper()
        {
            
        }

        public string Property { get; set; }

        public string Value { get; set; }
    }

    public class DetectionMethodMsixHelper
    {
        public string Property { get; set; }

        public string Value { get; set; }
    }
}
