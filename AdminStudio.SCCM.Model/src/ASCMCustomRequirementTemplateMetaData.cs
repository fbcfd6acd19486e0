/*
 * Persists the metadata of a custom requirement template: its name, description, scope and logical
 * identifiers, and the device, condition, setting and data types it applies to. It sits between a
 * parent ASCMCustomRequirementTemplate, the ASCMRequirement objects built from it and its
 * per-connection ASCMCustomRequirementDeployment records, all joined by named XPO associations.
 * IsInUse walks the linked requirements and queries the session for requirement groups to decide
 * whether the metadata is still referenced.
 */
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMCustomRequirementTemplateMetaData : XPObject
    {
        #region Business Methods

        /// <summary>
        /// Each requirement in the collection is examined until one is found in use; an empty
        /// collection gives false.
        /// </summary>
        public bool IsInUse
        {
            get
            {
                // Look for a relation to a requirement group.
                foreach (ASCMRequirement requirement in Requirement)
                {
                    // A fresh list is built for every requirement and holds only that
                    // requirement's Oid, so each pass queries groups for one requirement at a
                    // time.
                    List<int> requirementOids = new List<int>();

                    // special case to rule out app, package or deployment type dependencies
                    if ((requirement.DeploymentType != null) && (requirement.Package != null))
                        return true;

                    requirementOids.Add(requirement.Oid);

                    // Reads the ASCMRequirementGroup objects whose Requirement Oid is in the list;
                    // the using block disposes the collection before the next requirement is
                    // checked.
                    using (XPCollection<ASCMRequirementGroup> requirementGroups = new XPCollection<ASCMRequirementGroup>
                        (Session, new InOperator("Requirement.Oid", requirementOids)))
                    {
                        // Count forces the collection to load, and a single referencing group is
                        // enough to report the metadata as in use.
                        if (requirementGroups.Count > 0)
                            return true;
                    }
                }

                // Reached only when no requirement met either test.
                return false;
            }
        }

        #endregion

        public ASCMCustomRequirementTemplateMetaData(Session session)
            : base(session)
        {
        }
        public ASCMCustomRequirementTemplateMetaData()
            : base(Session.DefaultSession)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region persistent properties

        private string fName;
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>("Name", ref fName, value); }
        }

        private string fDescription;
        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue<string>("Description", ref fDescription, value); }
        }

        private string fAuthoringScopeID;
        [Size(256)]
        public string AuthoringScopeID
        {
            get { return fAuthoringScopeID; }
            set { SetPropertyValue<string>("AuthoringScopeID", ref fAuthoringScopeID, value); }
        }

        private string fLogicalName;
        [Size(256)]
        public string LogicalName
        {
            get { return fLogicalName; }
            set { SetPropertyValue<string>("LogicalName", ref fLogicalName, value); }
        }

        private DeviceType fDeviceType;
        public DeviceType DeviceType
        {
            get { return fDeviceType; }
            set { SetPropertyValue<DeviceType>("DeviceType", ref fDeviceType, value); }
        }

        private ConditionType fConditionType;
        public ConditionType ConditionType
        {
            get { return fConditionType; }
            set { SetPropertyValue<ConditionType>("ConditionType", ref fConditionType, value); }
        }

        private SettingType fSettingType;
        public SettingType SettingType
        {
            get { return fSettingType; }
            set { SetPropertyValue<SettingType>("SettingType", ref fSettingType, value); }
        }

        private DataType fDataType;
        public DataType DataType
        {
            get { return fDataType; }
            set { SetPropertyValue<DataType>("DataType", ref fDataType, value); }
        }

        private ASCMCustomRequirementTemplate fCustomRequirementTemplate;
        /// <summary>
        /// Single-object end of the association with
        /// ASCMCustomRequirementTemplate.CustomRequirementTemplateMetaData; XPO keeps that
        /// collection in step when this reference is set.
        /// </summary>
        [Association("ASCMCustomRequirementTemplateMetaDataReferencesASCMCustomRequirementTemplate")]
        public ASCMCustomRequirementTemplate CustomRequirementTemplate
        {
            get { return fCustomRequirementTemplate; }
            set { SetPropertyValue<ASCMCustomRequirementTemplate>("CustomRequirementTemplate", ref fCustomRequirementTemplate, value); }
        }

        /// <summary>
        /// Requirements built from this metadata; IsInUse iterates this collection.
        /// </summary>
        [Association("ASCMRequirementReferencesASCMCustomRequirementTemplateMetaData", typeof(ASCMRequirement))]
        public XPCollection<ASCMRequirement> Requirement
        {
            get { return GetCollection<ASCMRequirement>("Requirement"); }
        }

        [Association("ASCMCustomRequirementDeploymentReferencesASCMCustomRequirementTemplateMetaData", typeof(ASCMCustomRequirementDeployment))]
        public XPCollection<ASCMCustomRequirementDeployment> ASCMCustomRequirementDeploymentsCollection
        {
            get { return GetCollection<ASCMCustomRequirementDeployment>("ASCMCustomRequirementDeploymentsCollection"); }
        }
        #endregion
    }
}
