/*
 * Maps the cssysConnectionPlugin table, whose rows link a connection to a supported package type
 * and own a collection of connection group deployments. GetConnectionByPlugin finds the link row
 * for a connection given that connection's name, joining plugin rows to connection rows through
 * two XPQuery sources on the same session.
 */
using System.Linq;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{   
    [Persistent("cssysConnectionPlugin")]
    public class SysConnectionPlugin : XPLiteObject
    {
        int fRowID;
        
        /// <summary>
        /// The key is generated by the database, so new rows should leave RowID unset.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get
            {
                return fRowID;
            }
            set
            {
                SetPropertyValue("RowID", ref fRowID, value);
            }
        }

        /// <summary>
        /// Keeps the plugin rows whose referenced connection has a Name equal to connectionName,
        /// and returns the first one, or null when none match. No ordering is applied, so if
        /// several rows match, which one is returned is not fixed.
        /// </summary>
        public static SysConnectionPlugin GetConnectionByPlugin(Session session, string connectionName)
        {
            var connections = new XPQuery<SysConnectionPlugin>(session);
            var connectionInfo = new XPQuery<SysConnectionInfo>(session);
            
            var join = from connection in connections
                       join connectionName_ in connectionInfo on connection.ConnectionRowID equals connectionName_
                       where connectionName_.Name == connectionName
                       select connection;

            return join.FirstOrDefault();

        }
        
        SysConnectionInfo fConnectionRowID;
        
        /// <summary>
        /// XPO pairs this reference with the collection on SysConnectionInfo by association name.
        /// Renaming it on one side only breaks the link.
        /// </summary>
        [Association("cssysConnectionPluginReferencescssysConnectionInfo1")]
        public SysConnectionInfo ConnectionRowID
        {
            get
            {
                return fConnectionRowID;
            }
            set
            {
                SetPropertyValue("ConnectionRowID", ref fConnectionRowID, value);
            }
        }
        ASCMSupportedPackageTypes fPluginRowID;
        
        /// <summary>
        /// This is a plain reference with no Association, so ASCMSupportedPackageTypes gets no
        /// back-collection through this property.
        /// </summary>
        public ASCMSupportedPackageTypes PluginRowID
        {
            get
            {
                return fPluginRowID;
            }
            set
            {
                SetPropertyValue("PluginRowID", ref fPluginRowID, value);
            }
        }
        
        /// <summary>
        /// This is the many side of a one-to-many association. The name passed to GetCollection
        /// must equal the property name.
        /// </summary>
        [Association("ASAppVServerConnectionGroupDeploymentReferencesSysConnectionPlugin", typeof(ASAppVServerConnectionGroupDeployment))]
        public XPCollection<ASAppVServerConnectionGroupDeployment> ConnectionGroupDeployments
        {
            get
            {
                return GetCollection<ASAppVServerConnectionGroupDeployment>("ConnectionGroupDeployments");
            }
        }
        /// <summary>
        /// Uses Session.DefaultSession, which DatabaseService.GetConnectionDetails disposes and
        /// clears.
        /// </summary>
        public SysConnectionPlugin() : base(Session.DefaultSession) { }
        public SysConnectionPlugin(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
