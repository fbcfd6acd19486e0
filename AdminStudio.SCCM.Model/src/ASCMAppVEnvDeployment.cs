/*
 * Stores what one App-V environment was given on one connection: its environment ID, scope ID and
 * publish date. Rows are found by the pair of environment and connection plugin. ASCMAppVEnv reads
 * them when it builds helpers and falls back to empty strings when no row matches.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    public class ASCMAppVEnvDeployment : XPObject
    {
        public ASCMAppVEnvDeployment(Session session) : base(session) { }

        #region Properties

        ASCMAppVEnv fAppVEnv;
        /// <summary>
        /// Pairs with ASCMAppVEnv.ASCMAppVEnvDeploymentsCollection through the shared association
        /// name.
        /// </summary>
        [Association("ASCMAppVEnvDeploymentReferencesASCMAppVEnv")]
        public ASCMAppVEnv AppVEnv
        {
            get { return fAppVEnv; }
            set { SetPropertyValue<ASCMAppVEnv>("AppVEnv", ref fAppVEnv, value); }
        }

        SysConnectionPlugin fConnectionPluginID;
        public SysConnectionPlugin ConnectionPluginID
        {
            get { return fConnectionPluginID; }
            set { SetPropertyValue<SysConnectionPlugin>("ConnectionPluginID", ref fConnectionPluginID, value); }
        }

        [Size(255)]
        public string AppVEnvID
        {
            get { return fAppVEnvID; }
            set { SetPropertyValue<string>("AppVEnvID", ref fAppVEnvID, value); }
        }

        [Size(255)]
        public string ScopeID
        {
            get { return fScopeID; }
            set { SetPropertyValue<string>("ScopeID", ref fScopeID, value); }
        }

        string fAppVEnvID;
        string fScopeID;
        DateTime fPublishDate;
        public DateTime PublishDate
        {
            get { return fPublishDate; }
            set { SetPropertyValue<DateTime>("PublishDate", ref fPublishDate, value); }
        }
        #endregion

        /// <summary>
        /// Resolves the connection name to its SysConnectionPlugin, then returns the first row
        /// whose AppVEnv and ConnectionPluginID both match, or null if none does. The AppVEnv
        /// criterion compares the reference with an integer key, so appvEnvID must be an
        /// ASCMAppVEnv Oid.
        /// </summary>
        public static ASCMAppVEnvDeployment GetAppVEnvDeploymentByConnection(Session session, int appvEnvID, string connectionName)
        {
            return session.FindObject<ASCMAppVEnvDeployment>(
                new BinaryOperator("AppVEnv", appvEnvID) &
                new BinaryOperator("ConnectionPluginID", SysConnectionPlugin.GetConnectionByPlugin(session, connectionName))
            );
        }
    }
}
