using DevExpress.Xpo;

using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// An XPO object that is never persisted. It carries a group test summary: application, group
    /// and package ids, name, product code, issue count, severity, result type, test type and
    /// deployment type. Every property writes its backing field only through SetPropertyValue, so
    /// the value is stored and XPO raises its change notification. Writing a field directly would
    /// skip that notification.
    /// </summary>
    [DisconnectedObject]
    [NonPersistent]
    public class ASGroupTestSummary : PersistentBase
    {
        int _applicationID;
        string _name;
        int _groupID;
        int _packageID;
        string _productCode;
        int _issues;
        int _severity;
        string _resultType;
        int _testType;
        string _deploymentType;

        public int ApplicationID
        {
            get { return _applicationID; }
            // SetPropertyValue is given the same property name as the one it belongs to, so
            // listeners can match the change to this property. Keep the name string in step if a
            // property is renamed.
            set { SetPropertyValue("ApplicationID", ref _applicationID, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetPropertyValue<string>("Name", ref _name, value); }
        }

        public int GroupID
        {
            get { return _groupID; }
            set { SetPropertyValue("GroupID", ref _groupID, value); }
        }

        public int PackageID
        {
            get { return _packageID; }
            set { SetPropertyValue("PackageID", ref _packageID, value); }
        }

        public string ProductCode
        {
            get { return _productCode; }
            set { SetPropertyValue<string>("ProductCode", ref _productCode, value); }
        }

        public int Issues
        {
            get { return _issues; }
            set { SetPropertyValue("Issues", ref _issues, value); }
        }

        public int Severity
        {
            get { return _severity; }
            set { SetPropertyValue("Severity", ref _severity, value); }
        }

        public string ResultType
        {
            get { return _resultType; }
            set { SetPropertyValue<string>("ResultType", ref _resultType, value); }
        }

        public int TestType
        {
            get { return _testType; }
            set { SetPropertyValue("TestType", ref _testType, value); }
        }

        public string DeploymentType
        {
            get { return _deploymentType; }
            set { SetPropertyValue<string>("DeploymentType", ref _deploymentType, value); }
        }

        /// <summary>
        /// A Session is required, as for any XPO PersistentBase, even though the object is not
        /// saved.
        /// </summary>
        public ASGroupTestSummary(Session session) : base(session) { }
    }
}
