using System.Linq;
using DevExpress.Xpo;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Holds the GUIDs a group got when deployed to one connection plugin. At most one row per
    /// group and connection is expected by the lookup.
    /// </summary>
    public class ASAppVServerConnectionGroupDeployment : XPObject
    {
        #region Private Fields & Constructors
        private ASAppVServerConnectionGroup fGroupID;
        private SysConnectionPlugin fConnectionPluginID;
        private string fGroupGUID;
        private string fVersionGUID;


        public static ASAppVServerConnectionGroupDeployment GetAppVConGroupDeploymentByConnection(Session session, int groupId, string connectionName)
        {

            // Resolves the connection name to a plugin object first. FindObject returns null when
            // nothing matches.
            return session.FindObject<ASAppVServerConnectionGroupDeployment>(new BinaryOperator("GroupID", groupId) & new BinaryOperator("ConnectionPluginID", SysConnectionPlugin.GetConnectionByPlugin(session, connectionName)));

        }
        #region Constructors
        public ASAppVServerConnectionGroupDeployment()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASAppVServerConnectionGroupDeployment(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.  
        }
        #endregion
        #endregion

        #region Properties

        [Association(@"ASAppVServerConnectionGroupDeploymentReferencesASAppVServerConnectionGroup")]
        public ASAppVServerConnectionGroup GroupID
        {
            get { return fGroupID; }
            set { SetPropertyValue<ASAppVServerConnectionGroup>("GroupID", ref fGroupID, value); }
        }

        [Association(@"ASAppVServerConnectionGroupDeploymentReferencesSysConnectionPlugin")]
        public SysConnectionPlugin ConnectionPluginID
        {
            get { return fConnectionPluginID; }
            set { SetPropertyValue<SysConnectionPlugin>("ConnectionPluginID", ref fConnectionPluginID, value); }
        }

        /// <summary>
        /// GUIDs are kept as strings of default length, so no format is checked.
        /// </summary>
        public string GroupGUID
        {
            get { return fGroupGUID; }
            set { SetPropertyValue<string>("GroupGUID", ref fGroupGUID, value); }
        }

        public string VersionGUID
        {
            get { return fVersionGUID; }
            set { SetPropertyValue<string>("VersionGUID", ref fVersionGUID, value); }
        }
        #endregion
    }
}
