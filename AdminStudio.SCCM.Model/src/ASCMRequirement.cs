/*
 * Persists one requirement of a deployment type, with its operator, value and category, and
 * converts between it and RequirementHelper objects. CreateRequirement turns a helper into a new
 * persistent requirement and stores the category as a string. BuildRequirementHelper and
 * CreateRequirementHelper go the other way, parsing that string to pick a user, device or custom
 * helper. Custom requirements branch on the linked template metadata: setting conditions are
 * rebuilt through CreateRequirementSettingHelper and, for file or registry key settings, from
 * linked permission or attribute records, while group conditions go through ASCMRequirementGroup.
 * Display properties combine the definition, operator and value into a readable clause.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRequirement : XPObject
    {
        #region private memeber
        /// <summary>
        /// The three category strings stored in Category. CreateRequirement writes them and
        /// CreateRequirementHelper parses them back with Enum.Parse, so each must spell a
        /// RequirementCategory member name exactly.
        /// </summary>
        private const string REQUIREMENT_CATEGORY_USER = "User";
        private const string REQUIREMENT_CATEGORY_DEVICE = "Device";
        private const string REQUIREMENT_CATEGORY_CUSTOM = "Custom";

        /// <summary>
        /// Backing fields for the persisted properties below. The fields grouped under the
        /// registry, custom, free disk space and file regions are read only for requirements of
        /// that kind.
        /// </summary>
        private ASCMDeploymentType fDeploymentType;
        private ASCMPackage fPackage;
        private ASCMRequirementDefinition fRequirementDefinition;
        private ASExpressionOperator fOperator;
        private string fValue;
        private string fCategory;

        private CustomRequirementProperty fProperty;

        private bool fExistOnClientDevice;
        private RuleType fRuleType;

        #region registry requirements
        private ASCMRegistryKeyGroup fRegistryKeyGroup;
        #endregion

        #region custom requirement
        private ASCMCustomRequirementTemplateMetaData fCustomRequirementTemplate;
        #endregion

        #region freedisk space requirement
        private string fDrive;
        #endregion

        #region file requirements
        private ASCMFileAttributes fFileAttributes;
        private ASCMFilePermissionGroup fFilePermissionGroup;
        #endregion
        #endregion

        /// <summary>
        /// Creates the requirement in the given session and copies the operator, category and
        /// deployment type. RequirementDefinition is found by matching the definition's LogicalName
        /// to the integer value of requirementHelper.Definition, and it is left null for custom
        /// helpers, which are identified by their template instead.
        /// </summary>
        public static ASCMRequirement CreateRequirement(Session session, ASCMPackage package, ASCMDeploymentType deploymentType, RequirementHelper requirementHelper)
        {
            ASCMRequirement requirement = new ASCMRequirement(session)
            {
                Package = package,
                Operator = requirementHelper.Operator,
                RequirementDefinition = !(requirementHelper is CustomRequirementHelper) ? session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", (int)requirementHelper.Definition)) : null,
                Category = GetRequirementCategoryString(requirementHelper.Category),
                DeploymentType = deploymentType
            };

            // Operating system values go through ASCMOperatingSystem, which receives the
            // requirement, the raw value and the deployment type. Every other definition stores
            // the helper's Value unchanged.
            if (requirementHelper.Definition == AdminStudio.Utilities.RequirementDefinition.OperatingSystem)
            {
                ASCMOperatingSystem.SetOperatingSystemRequirementValue(session, requirement, requirementHelper.Value, deploymentType);
            }
            else
            {
                requirement.Value = requirementHelper.Value;
            }

            // Only a free disk space helper carries a drive; for other helpers Drive stays null,
            // and CreateRequirementHelper reads it back only for FreeDiskSpace definitions.
            FreeDiskSpaceRequirementHelper helper = requirementHelper as FreeDiskSpaceRequirementHelper;

            if (helper != null)
                requirement.Drive = helper.Drive;

            // A custom requirement names its global condition (by template or template name), and
            // a setting of one keeps its rule, as CreateRequirementHelper reads them back.
            CustomRequirementHelper customHelper = requirementHelper as CustomRequirementHelper;
            if (customHelper != null)
            {
                // The template object's Name wins over TemplateName when a template is present. If
                // no metadata has that name, FindObject returns null and CustomRequirementTemplate
                // stays null.
                requirement.CustomRequirementTemplate = session.FindObject<ASCMCustomRequirementTemplateMetaData>(new BinaryOperator("Name", customHelper.Template != null ? customHelper.Template.Name : customHelper.TemplateName));
                CustomRequirementSettingHelper settingHelper = customHelper as CustomRequirementSettingHelper;
                if (settingHelper != null)
                {
                    requirement.RuleType = settingHelper.RuleType;
                    // A missing Existential part counts as false rather than failing.
                    requirement.ExistOnClientDevice = settingHelper.Existential != null && settingHelper.Existential.ConditionMustExist;
                    FileRequirementHelper fileHelper = settingHelper as FileRequirementHelper;
                    // Property is stored only for file settings, where ProcessFileRequirement
                    // later uses it to choose between permissions, attributes or a plain
                    // comparison.
                    if (fileHelper != null)
                        requirement.Property = fileHelper.Property;
                }
            }

            return requirement;
        }

        /// <summary>
        /// Produces one helper per requirement of the deployment type, in collection order. An
        /// entry is null whenever CreateRequirementHelper matches no category.
        /// </summary>
        public static IList<RequirementHelper> BuildRequirementHelper(Session session, ASCMDeploymentType deploymentType, string connectionName)
        {
            IList<RequirementHelper> requirementHelpers = new List<RequirementHelper>();

            foreach (ASCMRequirement requirement in deploymentType.Requirements)
            {
                requirementHelpers.Add(CreateRequirementHelper(session, requirement, connectionName));
            }

            return requirementHelpers;
        }

        public static RequirementHelper CreateRequirementHelper(Session session, ASCMRequirement requirement, string connectionName)
        {
            // Category is parsed by name, so a null Category throws ArgumentNullException and a
            // string that names no member throws ArgumentException. The default branch can still
            // be reached, for example by a numeric string that matches no case.
            switch ((RequirementCategory)Enum.Parse(typeof(RequirementCategory), requirement.Category))
            {
                case RequirementCategory.User:
                    // User and device requirements need a RequirementDefinition, and a null one
                    // here throws. The definition's LogicalName is cast straight to the Utilities
                    // RequirementDefinition enum, the reverse of the integer lookup in
                    // CreateRequirement.
                    return new UserRequirementHelper((AdminStudio.Utilities.RequirementDefinition)requirement.RequirementDefinition.LogicalName, requirement.Operator, requirement.Value);

                case RequirementCategory.Device:
                    // Free disk space is the one device definition that also restores Drive.
                    if (requirement.RequirementDefinition.LogicalName == LogicalName.FreeDiskSpace)
                    {
                        return new FreeDiskSpaceRequirementHelper((AdminStudio.Utilities.RequirementDefinition)requirement.RequirementDefinition.LogicalName,
                                                        requirement.Operator,
                                                        requirement.Value,
                                                        requirement.Drive);
                    }
                    else
                    {
                        return new DeviceRequirementHelper((AdminStudio.Utilities.RequirementDefinition)requirement.RequirementDefinition.LogicalName, requirement.Operator, requirement.Value);
                    }

                case RequirementCategory.Custom:
                    return CreateCustomRequirementHelper(session, requirement, connectionName);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Rebuilds a custom requirement helper. CustomRequirementTemplate must be set, since its
        /// Oid, name and description are read without a null check.
        /// </summary>
        private static RequirementHelper CreateCustomRequirementHelper(Session session, ASCMRequirement requirement, string connectionName)
        {
            // The deployment record is looked up in the requirement's own session for the given
            // connection. When none exists, LogicalName and CMScopeId fall back to empty strings
            // rather than null.
            ASCMCustomRequirementDeployment requirementDeployment = ASCMCustomRequirementDeployment.GetCustomRequirementDeploymentByConnection(requirement.Session, requirement.CustomRequirementTemplate, connectionName);
            
            CustomRequirementTemplateHelper templateHelper = new CustomRequirementTemplateHelper
            {
                Id = requirement.CustomRequirementTemplate.Oid,
                Name = requirement.CustomRequirementTemplate.Name,
                Description = requirement.CustomRequirementTemplate.Description,
                LogicalName = requirementDeployment != null ? requirementDeployment.LogicalName : string.Empty,
                CMScopeId = requirementDeployment != null ? requirementDeployment.AuthoringScopeID : string.Empty
            };

            #region requirement setting
            // Setting conditions check RuleType first: an existential rule returns a plain
            // exists-or-not helper whatever the setting type. Only the remaining rules branch on
            // registry key, file system or other settings.
            if (requirement.CustomRequirementTemplate.ConditionType == ConditionType.Setting)
            {
                templateHelper.CustomRequirement = CreateRequirementSettingHelper(requirement.CustomRequirementTemplate);

                if (requirement.RuleType == RuleType.Existential)
                {
                    return new CustomRequirementSettingHelper(templateHelper, requirement.ExistOnClientDevice);
                }
                else if (requirement.CustomRequirementTemplate.SettingType == SettingType.Registrykey)
                {
                    // Registry key permissions are always compared with IsEquals and need
                    // RegistryKeyGroup to be set. The group's Exclusive flag and its permission
                    // list both come from that one record.
                    return new RegistryKeyPermissionsHelper(templateHelper, requirement.RuleType, requirement.RegistryKeyGroup.Exclusive, ASExpressionOperator.IsEquals, ASCMRegistryPermission.BuildRegistryPermissionGroup(requirement.RegistryKeyGroup));
                }
                else if (requirement.CustomRequirementTemplate.SettingType == SettingType.FileSystem)
                {
                    return ProcessFileRequirement(requirement, templateHelper);
                }
                else
                {
                    // Any other setting type, registry value included, uses the stored Operator
                    // and Value.
                    return new CustomRequirementSettingHelper(templateHelper, requirement.RuleType, requirement.Operator, requirement.Value);
                }
            }
            #endregion
            #region requirement group
            else
            {
                // Group conditions rebuild their nested template through ASCMRequirementGroup
                // using the same session and connection, then keep the stored Operator and Value
                // on the expression helper.
                templateHelper.CustomRequirement = ASCMRequirementGroup.CreateTemplate(session, requirement.CustomRequirementTemplate.CustomRequirementTemplate, connectionName);
                
                return new CustomRequirementExpressionHelper
                {
                    Operator = requirement.Operator,
                    Value = requirement.Value,
                    Template = templateHelper
                };
            }
            #endregion
        }

        /// <summary>
        /// Picks the file helper by the stored Property. Permissions reads FilePermissionGroup with
        /// IsEquals, Attributes copies the six flags from FileAttributes, and any other property
        /// uses Operator and Value. The linked record for the chosen branch must be set.
        /// </summary>
        private static RequirementHelper ProcessFileRequirement(ASCMRequirement requirement, CustomRequirementTemplateHelper templateHelper)
        {
            if (requirement.Property == CustomRequirementProperty.Permissions)
            {
                return new FileRequirementPermissionsHelper(templateHelper,
                                                            requirement.RuleType,
                                                            requirement.Property,
                                                            requirement.FilePermissionGroup.Exclusive,
                                                            ASExpressionOperator.IsEquals,
                                                            ASCMFilePermission.BuildFilePermission(requirement.FilePermissionGroup));
            }
            else if (requirement.Property == CustomRequirementProperty.Attributes)
            {
                // Note the name change: the record's Archive flag fills the helper's Archived
                // property.
                return new FileRequirementAttributesHelper(templateHelper, requirement.RuleType, requirement.Property)
                {
                    Archived = requirement.FileAttributes.Archive,
                    Compressed = requirement.FileAttributes.Compressed,
                    Encrypted = requirement.FileAttributes.Encrypted,
                    Hidden = requirement.FileAttributes.Hidden,
                    ReadOnly = requirement.FileAttributes.ReadOnly,
                    System = requirement.FileAttributes.System
                };
            }
            else
            {
                return new FileRequirementHelper(templateHelper, requirement.RuleType, requirement.Property, requirement.Operator, requirement.Value);
            }
        }

        /// <summary>
        /// Maps the metadata's SettingType to the template class that builds its condition, passing
        /// the linked template. Both registry kinds share ASCMRegistryRequirementTemplate, which
        /// returns a value or key condition depending on whether its Value is set. An unknown type
        /// yields null.
        /// </summary>
        public static CustomRequirementCondition CreateRequirementSettingHelper(ASCMCustomRequirementTemplateMetaData requirementTemplateMetaData)
        {
            ASCMCustomRequirementTemplate template = requirementTemplateMetaData.CustomRequirementTemplate;

            switch (requirementTemplateMetaData.SettingType)
            {
                case SettingType.FileSystem:
                    return ASCMFileRequirementTemplate.CreateTemplate(template);

                case SettingType.IISMetabase:
                    return ASCMIISRequirementTemplate.CreateTemplate(template);

                case SettingType.Registryvalue:
                case SettingType.Registrykey:
                    return ASCMRegistryRequirementTemplate.CreateTemplate(template);

                case SettingType.Script:
                    return ASCMScriptRequirementTemplate.CreateTemplate(template);

                case SettingType.SqlQuery:
                    return ASCMSqlRequirementTemplate.CreateTemplate(template);

                case SettingType.WqlQuery:
                    return ASCMWQLRequirementTemplate.CreateTemplate(template);

                case SettingType.XPathQuery:
                    return ASCMXPathReqTemplate.CreateTemplate(template);

                default:
                    return null;
            }
        }

        #region properties
        /// <summary>
        /// Looks up the operator's display record on every read. It returns an empty string when
        /// the object has no session or when no definition matches Operator.
        /// </summary>
        public string OperatorDisplayText
        {
            get
            {
                if (this.Session == null)
                    return string.Empty;

                ASCMExpressionOperatorDefinition operatorDefinition = this.Session.FindObject<ASCMExpressionOperatorDefinition>(new BinaryOperator("ASExpressionOperator", Operator));

                if (operatorDefinition == null)
                    return string.Empty;

                return operatorDefinition.DisplayName;
            }
        }

        /// <summary>
        /// Inverse of the Enum.Parse in CreateRequirementHelper. A value outside the three cases
        /// returns null, which would leave Category null and make that later parse throw.
        /// </summary>
        public static string GetRequirementCategoryString(RequirementCategory category)
        {
            switch (category)
            {
                case RequirementCategory.Custom:
                    return REQUIREMENT_CATEGORY_CUSTOM;

                case RequirementCategory.Device:
                    return REQUIREMENT_CATEGORY_DEVICE;

                case RequirementCategory.User:
                    return REQUIREMENT_CATEGORY_USER;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each check is an exact, case-sensitive comparison with the stored string, so a Category
        /// of user in lower case would match none of them.
        /// </summary>
        public bool IsUserCategory
        {
            get { return Category == REQUIREMENT_CATEGORY_USER; }
        }

        public bool IsDeviceCategory
        {
            get { return Category == REQUIREMENT_CATEGORY_DEVICE; }
        }

        public bool IsCustomCategory
        {
            get { return Category == REQUIREMENT_CATEGORY_CUSTOM; }
        }

        /// <summary>
        /// Prefers the definition's display name. Custom requirements, which have no definition,
        /// describe their template instead, and anything else shows an empty string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.RequirementDefinition != null)
                {
                    return this.RequirementDefinition.DisplayName;
                }
                else if (IsCustomCategory) 
                {
                    return GetCustomConditionText();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Falls back to LogicalName.None when no definition is linked, as for custom requirements.
        /// </summary>
        public LogicalName LogicalName
        {
            get
            {
                if (this.RequirementDefinition != null)
                {
                    return this.RequirementDefinition.LogicalName;
                }
                else
                {
                    return LogicalName.None;
                }
            }
        }

        /// <summary>
        /// Joins the three parts with single spaces. With DisplayName A, operator text B and value
        /// C it gives 'A B C', and an empty operator text still leaves two spaces, giving 'A  C'.
        /// </summary>
        public string Clause
        {
            get { return string.Format("{0} {1} {2}", DisplayName, OperatorDisplayText, DisplayValue); }
        }

        /// <summary>
        /// Builds the text for a custom requirement. An existential rule gives '&lt;template&gt;
        /// exist on client device', file settings give '&lt;property display name&gt; of
        /// &lt;template&gt;', registry keys give 'Permissions Of &lt;template&gt;', and other
        /// settings give the template name alone. Without a template the result is empty.
        /// </summary>
        private string GetCustomConditionText()
        {
            if (this.CustomRequirementTemplate != null)
            {
                if (this.RuleType == RuleType.Existential)
                {
                    return string.Format("{0} exist on client device", this.CustomRequirementTemplate.Name);
                }
                else
                {
                    switch (this.CustomRequirementTemplate.SettingType)
                    {
                        case SettingType.FileSystem:
                            // If no property definition matches Property, the break drops to the
                            // final return and the text is empty rather than the template name.
                            ASCMCustomRequirementPropertyDefinition filePropertyDefinition = this.Session.FindObject<ASCMCustomRequirementPropertyDefinition>(new BinaryOperator("FileProperty", Property));
                            if (filePropertyDefinition != null)
                            {
                                return string.Format("{0} of {1}", filePropertyDefinition.DisplayName, this.CustomRequirementTemplate.Name);
                            }
                            break;
                        case SettingType.Registrykey:
                            return  "Permissions Of " + this.CustomRequirementTemplate.Name;
                        default:
                            return this.CustomRequirementTemplate.Name;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Operating system values are shown through their display names from ASCMOperatingSystem;
        /// every other requirement shows Value as stored.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (this.RequirementDefinition != null && this.RequirementDefinition.LogicalName == LogicalName.OperatingSystem)
                {
                    return ASCMOperatingSystem.GetDisplayNameByLogicalName(this.Session, Value);
                }
                else
                {
                    return Value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The Session form works in the caller's unit of work; the parameterless form uses
        /// Session.DefaultSession.
        /// </summary>
        public ASCMRequirement(Session session) : base(session) {}
        public ASCMRequirement() : base(Session.DefaultSession) {}

        /// <summary>
        /// Runs only for newly created objects and adds nothing to the base, so new requirements
        /// start with default enum values and null references.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [Association("ASCMRequirementReferencesASCMDeploymentType")]
        public ASCMDeploymentType DeploymentType
        {
            get { return fDeploymentType; }
            set { SetPropertyValue<ASCMDeploymentType>(nameof(DeploymentType), ref fDeploymentType, value); }
        }

        [Association("ASCMRequirementReferencescstblPackage")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set { SetPropertyValue<ASCMPackage>(nameof(Package), ref fPackage, value); }
        }

        [Association("ASCMRequirementReferencesASCMRequirementDefinition")]
        public ASCMRequirementDefinition RequirementDefinition
        {
            get { return fRequirementDefinition; }
            set { SetPropertyValue<ASCMRequirementDefinition>(nameof(RequirementDefinition), ref fRequirementDefinition, value); }
        }

        public ASExpressionOperator Operator
        {
            get { return fOperator; }
            set { SetPropertyValue<ASExpressionOperator>(nameof(Operator), ref fOperator, value); }
        }

        /// <summary>
        /// Unlimited size makes XPO map Value to an unbounded text column rather than its default
        /// string length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Value
        {
            get { return fValue; }
            set { SetPropertyValue<string>(nameof(Value), ref fValue, value); }
        }

        /// <summary>
        /// Holds one of the three category constants. CreateRequirement writes it, and the
        /// Is...Category properties and CreateRequirementHelper read it.
        /// </summary>
        public string Category
        {
            get { return fCategory; }
            set { SetPropertyValue<string>(nameof(Category), ref fCategory, value); }
        }

        public CustomRequirementProperty Property
        {
            get { return fProperty; }
            set { SetPropertyValue<CustomRequirementProperty>(nameof(Property), ref fProperty, value); }
        }

        public bool ExistOnClientDevice
        {
            get { return fExistOnClientDevice; }
            set { SetPropertyValue<bool>(nameof(ExistOnClientDevice), ref fExistOnClientDevice, value); }
        }

        /// <summary>
        /// Read together with ExistOnClientDevice: an Existential rule makes the custom helper and
        /// the display text ignore Operator and Value.
        /// </summary>
        public RuleType RuleType
        {
            get { return fRuleType; }
            set { SetPropertyValue<RuleType>(nameof(RuleType), ref fRuleType, value); }
        }

        #region registry requirement
        [Association("ASCMRequirementReferencesASCMRegistryKeyGroup")]
        public ASCMRegistryKeyGroup RegistryKeyGroup
        {
            get { return fRegistryKeyGroup; }
            set { SetPropertyValue<ASCMRegistryKeyGroup>(nameof(RegistryKeyGroup), ref fRegistryKeyGroup, value); }
        }
        #endregion

        #region custom requirement
        /// <summary>
        /// CreateRequirement fills this by looking the metadata up by name, and
        /// CreateCustomRequirementHelper dereferences it without a null check.
        /// </summary>
        [Association("ASCMRequirementReferencesASCMCustomRequirementTemplateMetaData")]
        public ASCMCustomRequirementTemplateMetaData CustomRequirementTemplate
        {
            get { return fCustomRequirementTemplate; }
            set { SetPropertyValue<ASCMCustomRequirementTemplateMetaData>(nameof(CustomRequirementTemplate), ref fCustomRequirementTemplate, value); }
        }
        #endregion

        #region free disk space
        /// <summary>
        /// Drive is limited to 255 characters in storage.
        /// </summary>
        [Size(255)]
        public string Drive
        {
            get { return fDrive; }
            set { SetPropertyValue<string>(nameof(Drive), ref fDrive, value); }
        }
        #endregion

        #region file requirement properties
        [Association("ASCMRequirementReferencesASCMFileAttributes")]
        public ASCMFileAttributes FileAttributes
        {
            get { return fFileAttributes; }
            set { SetPropertyValue<ASCMFileAttributes>(nameof(FileAttributes), ref fFileAttributes, value); }
        }

        [Association("ASCMRequirementReferencesASCMFilePermissionGroup")]
        public ASCMFilePermissionGroup FilePermissionGroup
        {
            get { return fFilePermissionGroup; }
            set { SetPropertyValue<ASCMFilePermissionGroup>(nameof(FilePermissionGroup), ref fFilePermissionGroup, value); }
        }
        #endregion

        #region requirement builder properties
        private ConnectorOperator fConnector;
        public ConnectorOperator Connector
        {
            get { return fConnector; }
            set { SetPropertyValue<ConnectorOperator>(nameof(Connector), ref fConnector, value); }
        }
        #endregion

        /// <summary>
        /// The collection side of the link to requirement groups. GetCollection loads it lazily by
        /// property name, so the string must keep matching the property.
        /// </summary>
        [Association("ASCMRequirementGroupReferencesASCMRequirement", typeof(ASCMRequirementGroup))]
        public XPCollection<ASCMRequirementGroup> RequirementGroups
        {
            get { return GetCollection<ASCMRequirementGroup>("RequirementGroups"); }
        }
    }
}
