/*
 * Stores, per connection plugin, a deployed copy of a custom requirement template's metadata,
 * along with its logical name, authoring scope ID and publish date.
 * GetCustomRequirementDeploymentByConnection first turns a connection name into its
 * SysConnectionPlugin object. It then fetches the record that matches both that plugin and the
 * given metadata. The metadata link is one end of an XPO association whose other end is
 * ASCMCustomRequirementDeploymentsCollection on ASCMCustomRequirementTemplateMetaData.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMCustomRequirementDeployment : XPObject
    {
        public ASCMCustomRequirementDeployment(Session session)
            : base(session)
        {
        }
        /// <summary>
        /// Binds the object to Session.DefaultSession, so it belongs to the default session rather
        /// than to one chosen by the caller.
        /// </summary>
        public ASCMCustomRequirementDeployment()
            : base(Session.DefaultSession)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region Methods
        internal static ASCMCustomRequirementDeployment GetCustomRequirementDeploymentByConnection(Session session, ASCMCustomRequirementTemplateMetaData customRequirementTemplateMetaData, string connectionName)
        {
            // The two criteria are joined with &, so a record matches only when both the metadata
            // and the plugin agree; FindObject returns the first match, or null when none exists.
            return session.FindObject<ASCMCustomRequirementDeployment>(new BinaryOperator("CustomRequirementTemplateMetaData", customRequirementTemplateMetaData) &
                new BinaryOperator("ConnectionPluginID", SysConnectionPlugin.GetConnectionByPlugin(session, connectionName)));
        }
        #endregion

        #region Properties
        private ASCMCustomRequirementTemplateMetaData fCustomRequirementTemplateMetaData;
        [Association("ASCMCustomRequirementDeploymentReferencesASCMCustomRequirementTemplateMetaData")]
        public ASCMCustomRequirementTemplateMetaData CustomRequirementTemplateMetaData
        {
            get { return fCustomRequirementTemplateMetaData; }
            set { SetPropertyValue<ASCMCustomRequirementTemplateMetaData>("CustomRequirementTemplateMetaData", ref fCustomRequirementTemplateMetaData, value); }
        }

        private string fLogicalName;
        [Size(256)]
        public string LogicalName
        {
            get { return fLogicalName; }
            set { SetPropertyValue("LogicalName", ref fLogicalName, value); }
        }

        private SysConnectionPlugin fConnectionPluginID;
        /// <summary>
        /// Holds the SysConnectionPlugin object itself rather than a number, and the lookup above
        /// compares against that object.
        /// </summary>
        public SysConnectionPlugin ConnectionPluginID
        {
            get { return fConnectionPluginID; }
            set { SetPropertyValue("ConnectionPluginID", ref fConnectionPluginID, value); }
        }

        private DateTime fPublishDate;
        public DateTime PublishDate
        {
            get { return fPublishDate; }
            set { SetPropertyValue("PublishDate", ref fPublishDate, value); }
        }

        private string fAuthoringScopeID;
        [Size(256)]
        public string AuthoringScopeID
        {
            get { return fAuthoringScopeID; }
            set { SetPropertyValue("AuthoringScopeID", ref fAuthoringScopeID, value); }
        }
        #endregion
    }
}
