using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Represents a dependency group that is part of deployment type.
    /// </summary>
    public class ASCMDependencyGroup : XPBaseObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ASCMDependencyGroup"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public ASCMDependencyGroup(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ASCMDependencyGroup"/> class.
        /// </summary>
        public ASCMDependencyGroup()
            : base(Session.DefaultSession)
        {
        }

        /// <summary>
        /// After the construction.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #endregion  //Constructors

        #region Properties
        private int fOID;
        /// <summary>
        /// Key(true) makes XPO generate the key value when the group is first saved.
        /// </summary>
        [Key(true)]
        public int OID
        {
            get { return fOID; }
            set { SetPropertyValue<int>("OID", ref fOID, value); }
        }

        private string fGroupName;
        public string GroupName
        {
            get { return fGroupName; }
            set { SetPropertyValue<string>("GroupName", ref fGroupName, value); }
        }

        private ASCMDeploymentType fDeploymentType;
        [Association("ASCMDependencyGroupReferencesASCMDeploymentType")]
        public ASCMDeploymentType DeploymentType
        {
            get { return fDeploymentType; }
            set { SetPropertyValue("DeploymentType", ref fDeploymentType, value); }
        }

        [Association("ASCMDependencyReferencesASCMDependencyGroup", typeof(ASCMDependency))]
        public XPCollection<ASCMDependency> Dependency
        {
            get { return GetCollection<ASCMDependency>("Dependency"); }
        }
        #endregion  //Properties

        public static ASCMDependencyGroup CreateGroup(Session session, ASCMPackage package, ASCMDeploymentType deploymentType, DependencyHelper depData)
        {
            // deploymentType must not be null because its Oid is read here; an existing group is
            // reused only when both the name and the deployment type match.
            ASCMDependencyGroup group = session.FindObject<ASCMDependencyGroup>(new BinaryOperator("GroupName", depData.GroupName) & new BinaryOperator("DeploymentType", deploymentType.Oid));
            if (group == null)
            {
                group = new ASCMDependencyGroup(session)
                {
                    DeploymentType = deploymentType,
                    GroupName = depData.GroupName,
                };
            }

            // A new dependency is created on every call, even when the group already existed, so
            // repeating a call with the same helper adds another dependency to the group.
            ASCMDependency dependency = new ASCMDependency(session);
            dependency.DeploymentType = deploymentType;
            dependency.Package = package;

            dependency.AutoInstall = depData.AutoInstall;
            dependency.ApplicationID = depData.ApplicationID;
            dependency.ApplicationScopeID = depData.ApplicationScopeID;
            dependency.DependencyID = depData.DependencyID;
            dependency.DependencyScopeID = depData.DependencyScopeID;
            dependency.Source = depData.Source;
            // Setting DependencyGroup places the dependency in this group's Dependency collection
            // through their shared association; nothing here saves or commits the session.
            dependency.DependencyGroup = group;
            dependency.Priority = depData.Priority;

            return group;
        }

        public IEnumerable<DependencyHelper> CreateHelpers(string connectionName)
        {
            // Capacity is preset to the number of dependencies, since exactly one helper is added
            // per dependency.
            List<DependencyHelper> dependencies = new List<DependencyHelper>(Dependency.Count);
            foreach (var dep in Dependency)
            {              
                // For a catalog dependency, meaning one whose DependentDT has an Application, the
                // IDs come from that deployment type for the named connection, and
                // ApplicationScopeID receives the same value as DependencyScopeID. Otherwise the
                // stored values are used: ApplicationID is cut at the first '|', so 'A1|Name'
                // becomes 'A1', and CatalogGroupID is -1.
                dependencies.Add(
                    new DependencyHelper()
                    {
                       AutoInstall = dep.AutoInstall,
                       ApplicationID = dep.GetApplicationID(connectionName),
                       ApplicationScopeID = dep.IsDependencyFromCatalog() ? dep.GetDependencyScopeID(connectionName) : dep.ApplicationScopeID,
                       DependencyID = dep.GetDependencyID(connectionName),
                       DependencyScopeID = dep.GetDependencyScopeID(connectionName),
                       Source = dep.Source,
                       GroupName = GroupName,
                       CatalogGroupID = dep.CatalogGroupID,
                       Priority = dep.Priority    
                    });
            }

            return dependencies;
        }
    }
}
