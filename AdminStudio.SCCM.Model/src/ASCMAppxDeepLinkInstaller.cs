/*
 * Models an Appx deep-link installer. It exposes its property values, builds detection rows from
 * the first deployment type's package, and creates Windows Store and operating system
 * requirements. CreateDefaultAppxRequirements reads the package's SupportedProcessors entity,
 * turns it into a comma-separated list of operating system logical names, and stores that list on
 * a new OneOf requirement. The requirements are created in the supplied unit of work, so they are
 * saved when it commits.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.SCCM.Model
{
    public class ASCMAppxDeepLinkInstaller : ASCMInstaller
    {
        public XPCollection<ASCMPropertyValue> UserExperience
        {
            // Builds a new filtered view over Properties on each access, keeping only values whose
            // property definition has the class ASCMAppxDeepLinkUserExperience.
            get { return new XPCollection<ASCMPropertyValue>(Properties, new BinaryOperator("Property.Class", "ASCMAppxDeepLinkUserExperience")); }
        }

        public List<DetectionMethodAppxHelper> DetectionMethodAppxDL
        {
            get
            {
                // Reads DeploymentTypes[0], so at least one deployment type must be linked; the
                // three rows pair detection field names with the package's product name,
                // manufacturer and version.
                List<DetectionMethodAppxHelper> items = new List<DetectionMethodAppxHelper>()
                {
                    new DetectionMethodAppxHelper { Property = "Name", Value = DeploymentTypes[0].Package.DisplayedProductName },
                    new DetectionMethodAppxHelper { Property = "Publisher", Value = DeploymentTypes[0].Package.Manufacturer },
                    new DetectionMethodAppxHelper { Property = "Version", Value = DeploymentTypes[0].Package.ProductVersion }
                };

                return items;
            }
        }

        public override void CreateInstallerProperties(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string> defaultPropertyValues)
        {
            // The base properties are created first, then the installer-specific property set and
            // the user-experience property set, each found by class name.
            base.CreateInstallerProperties(application, deploymentType, defaultPropertyValues);

            CreateDefaultProperties(application, deploymentType, "ASCMAppxDeepLinkInstaller", defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, "ASCMAppxDeepLinkUserExperience", defaultPropertyValues);
        }

        public static void CreateDefaultWindowsStoreRequirements(ASCMDeploymentType deploymentType, UnitOfWork uow)
        {
            ASCMRequirement requirement = new ASCMRequirement(uow);
            requirement.DeploymentType = deploymentType;
            requirement.Package = deploymentType.Package;
            requirement.Operator = ASExpressionOperator.IsEquals;
            requirement.Value = "1";
            requirement.Category = "Device";
            // The definition is matched by display name; if none matches, RequirementDefinition is
            // left null.
            requirement.RequirementDefinition = uow.FindObject<ASCMRequirementDefinition>(new BinaryOperator("DisplayName", "Windows Store inactive/Windows Store Global Condition"));
        }  
        
        public static void CreateDefaultAppxRequirements(ASCMDeploymentType deploymentType, UnitOfWork uow)
        {
            string entityKey = "SupportedProcessors";
            string supportedPorcessors = ASCMPackageData.GetEntityValueByKey(uow, entityKey, deploymentType.Package.RowID);

            // A missing or empty SupportedProcessors value creates no requirement.
            if (!string.IsNullOrEmpty(supportedPorcessors))
            {
                CreateDefaultOSRequirement(supportedPorcessors, deploymentType, uow);
            }
        }

        private static void CreateDefaultOSRequirement(string architecture, ASCMDeploymentType deploymentType, Session session)
        {
            ASCMRequirement requirement = new ASCMRequirement(session);
            requirement.DeploymentType = deploymentType;
            requirement.Package = deploymentType.Package;
            requirement.Operator = ASExpressionOperator.OneOf;
            requirement.Value = ParseProcessorArchitecture(architecture, session);
            requirement.Category = "Device";
            requirement.RequirementDefinition = session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", LogicalName.OperatingSystem));
        }

        private static string ParseProcessorArchitecture(string architecture, Session session)
        {
            string archValue;
            string[] wpOS = { "Windows 8", "Windows 8.1", "Windows Server 2012", "Windows Server 2012 R2", "Windows 10", "Windows Server 2016" };
            // The candidate systems are those whose AuthoringScopeId is listed in wpOS, and every
            // name in the result is drawn from this set.
            XPCollection<ASCMOperatingSystem> collOS = new XPCollection<ASCMOperatingSystem>(session,
                new InOperator("AuthoringScopeId", wpOS));
            try
            {
                string[] array = architecture.Split(',');
                List<string> result = new List<string>();
                foreach (var item in array)
                {
                    archValue = item.Trim();
                    // A neutral token, in any letter case, adds every candidate system regardless
                    // of architecture.
                    if (archValue.ToLower().Equals("neutral"))
                    {
                        result.AddRange(collOS.Select(x => x.LogicalName));
                        continue;
                    }

                    // Other tokens match case-sensitively as substrings of LogicalName; for "x86,
                    // ARM" the tokens x86 and ARM add the x86 names first, then the ARM names.
                    var osNames = collOS.Where(os => os.LogicalName.Contains(archValue)).Select(x => x.LogicalName);
                    result.AddRange(osNames);
                }

                // Distinct removes names that were added twice, for example when both neutral and
                // x64 appear, and keeps the order in which names were first seen.
                result = result.Distinct().ToList();
                return string.Join(",", result);
            }
            catch
            {
                // If parsing throws, the result falls back to the candidate systems whose logical
                // name contains ARM.
                return string.Join(",", collOS.Where(os => os.LogicalName.Contains("ARM")).Select(os => os.LogicalName));
            }
        }

        public override string ToString()
        {
            return "AppxDeepLink";
        }

        #region Constructor 

        public ASCMAppxDeepLinkInstaller() : base(Session.DefaultSession) { }

        public ASCMAppxDeepLinkInstaller(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();            
        }

        #endregion

        #region Persistent Properties

        [Association("ASCMPropertyValueReferencesASCMAppxDeepLinkInstaller", typeof(ASCMPropertyValue))]
        public XPCollection<ASCMPropertyValue> Properties
        {
            get { return GetCollection<ASCMPropertyValue>("Properties"); }
        }

        #endregion
    }
}
