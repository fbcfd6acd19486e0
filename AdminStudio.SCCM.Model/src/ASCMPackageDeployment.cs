/*
 * Records that a package was deployed through a given connection plugin, together with the
 * deployment's identifier and publish date. The static lookup first resolves the connection by
 * name, then finds the deployment row for that package and connection.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    public class ASCMPackageDeployment : XPObject
    {
        /// <summary>
        /// The plugin lookup runs before the query, and its result becomes the value compared with
        /// ConnectionPluginID. Package is matched on its key, so packageID 12 selects rows whose
        /// Package key is 12. Returns null when no row meets both conditions.
        /// </summary>
        public static ASCMPackageDeployment GetPackageDeploymentByConnection(Session session, int packageID, string connectionName)
        {
            return session.FindObject<ASCMPackageDeployment>(new BinaryOperator("Package", packageID) & new BinaryOperator("ConnectionPluginID", SysConnectionPlugin.GetConnectionByPlugin(session, connectionName)));
        }
        ASCMPackage fPackage;
        [Association("ASCMPackageDeploymentReferencesASCMPackage")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set { SetPropertyValue("Package", ref fPackage, value); }
        }
        SysConnectionPlugin fConnectionPluginID;
        public SysConnectionPlugin ConnectionPluginID
        {
            get { return fConnectionPluginID; }
            set { SetPropertyValue("ConnectionPluginID", ref fConnectionPluginID, value); }
        }
        string fDeploymentID;
        [Size(255)]
        public string DeploymentID
        {
            get { return fDeploymentID; }
            set { SetPropertyValue("DeploymentID", ref fDeploymentID, value); }
        }
        DateTime fPublishDate;
        public DateTime PublishDate
        {
            get { return fPublishDate; }
            set { SetPropertyValue("PublishDate", ref fPublishDate, value); }
        }
        public ASCMPackageDeployment(Session session) : base(session) { }
        public ASCMPackageDeployment() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
