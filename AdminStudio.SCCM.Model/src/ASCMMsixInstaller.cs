/*
 * Models an MSIX installer for an SCCM deployment type and turns the package's stored identity
 * data into detection values and device requirements. Identity properties come from
 * ASCMPackageData rows of the first deployment type's package, looked up by key.
 * CreateDefaultMsixRequirements reads the stored processor architecture, matches it to
 * ProcessorArchitecture, and narrows a fixed list of operating systems to a comma-separated list
 * of logical names. That list becomes the value of a new OneOf device requirement. Installer
 * properties are created in two classes: the installer's own class and the user-experience class
 * that UserExperience filters on.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AdminStudio.SCCM.Model
{
    public class ASCMMsixInstaller : ASCMInstaller
    {
        private const string Win10Higher = "Windows 10";

        /// <summary>
        /// Returns only the property values whose definition class is ASCMMsixUserExperience, the
        /// second class that CreateInstallerProperties creates.
        /// </summary>
        public XPCollection<ASCMPropertyValue> UserExperience
        {
            get { return new XPCollection<ASCMPropertyValue>(Properties, new BinaryOperator("Property.Class", "ASCMMsixUserExperience")); }
        }

        /// <summary>
        /// Enum.TryParse in ParseProcessorArchitecture matches the stored architecture text against
        /// these member names, ignoring case, so "neutral" gives NEUTRAL.
        /// </summary>
        public enum ProcessorArchitecture
        {
            [Description("x64")]
            X64,
            [Description("x64,x86")]
            X86,
            [Description("x64,x86,ARM")]
            NEUTRAL,
            [Description("ARM")]
            ARM
        }

        public string IdentityName
        {
            get { return GetEntityValueByKey(nameof(IdentityName)); }
        }

        public string IdentityProcessorArchitecture
        {
            get { return GetEntityValueByKey(nameof(IdentityProcessorArchitecture)); }
        }

        public string IdentityPublisher
        {
            get { return GetEntityValueByKey(nameof(IdentityPublisher)); }
        }

        public string IdentityResourceId
        {
            get { return GetEntityValueByKey(nameof(IdentityResourceId)); }
        }

        public string IdentityVersion
        {
            get { return GetEntityValueByKey(nameof(IdentityVersion)); }
        }

        /// ----------------------------------------------------------------
        /// Summary:
        ///     Returns entity value by key
        /// Parameters::
        ///     string key: the key we want to return the value for
        /// ----------------------------------------------------------------
        private string GetEntityValueByKey(string key)
        {
            // Needs at least one deployment type, because it reads the package of
            // DeploymentTypes[0]. The value comes from the row matching both the key and that
            // package.
            ASCMPackageData packageData = Session.FindObject<ASCMPackageData>(new BinaryOperator("EntityKey", key)
                    & new BinaryOperator("PkgRowID_", DeploymentTypes[0].Package));

            if (packageData != null)
                return packageData.EntityValue;
            // An absent row gives an empty string rather than null, so the identity properties and
            // DetectionMethodMsix never hold null from a missing row.
            return string.Empty;
        }

        public List<DetectionMethodMsixHelper> DetectionMethodMsix
        {
            get
            {
                // Builds a fresh list on each read, with one row for each of the five identity
                // values in a fixed order, each paired with its display label.
                return new List<DetectionMethodMsixHelper>
                {
                    new DetectionMethodMsixHelper { Property = "Name", Value = IdentityName },
                    new DetectionMethodMsixHelper { Property = "Publisher", Value = IdentityPublisher },
                    new DetectionMethodMsixHelper { Property = "Version", Value = IdentityVersion },
                    new DetectionMethodMsixHelper { Property = "Resource Id", Value = IdentityResourceId },
                    new DetectionMethodMsixHelper { Property = "Processor architecture", Value = IdentityProcessorArchitecture }
                };
            }
        }

        /// ----------------------------------------------------------------
        /// Summary:
        ///     Gets the value of a member of the deployment type installer.
        ///     For internal use only.
        /// Parameters:
        ///     string propertyName: the name of the member variable
        /// ----------------------------------------------------------------
        public override string GetInstallerProperty(string propertyName)
        {
            // Takes the first value with a matching name, so if a name appears twice only the
            // first one counts. An unknown name returns an empty string.
            ASCMPropertyValue propertyValue = Properties.FirstOrDefault(pv => pv.PropertyName == propertyName);
            if (propertyValue == null)
                return string.Empty;
            return propertyValue.Value;
        }

        public override string ToString()
        {
            return InstallerType.MSIX.ToString();
        }

        public override void CreateInstallerProperties(
            ASCMApplication application,
            ASCMDeploymentType deploymentType,
            Dictionary<string, string> defaultPropertyValues)
        {
            // The base call runs first, then the defaults for this installer's class and for the
            // user-experience class, each filled from defaultPropertyValues.
            base.CreateInstallerProperties(application, deploymentType, defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, nameof(ASCMMsixInstaller), defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, "ASCMMsixUserExperience", defaultPropertyValues);
        }

        public static void CreateDefaultMsixRequirements(ASCMDeploymentType deploymentType, UnitOfWork uow)
        {
            var property = nameof(IdentityProcessorArchitecture);
            var architecture = ASCMPackageData.GetEntityValueByKey(uow, property, deploymentType.Package.RowID);
            // Adds no requirement when the package has no stored architecture, or when it is
            // empty.
            if (!string.IsNullOrEmpty(architecture))
            {
                CreateRequirement(architecture, deploymentType, uow);
            }
        }

        private static void CreateRequirement(string architecture, ASCMDeploymentType deploymentType, Session session)
        {
            // The requirement's value is the comma-separated list of OS logical names that
            // ParseProcessorArchitecture returns, and it is compared with OneOf.
            var requirement = new ASCMRequirement(session)
            {
                DeploymentType = deploymentType,
                Package = deploymentType.Package,
                Operator = ASExpressionOperator.OneOf,
                Value = ParseProcessorArchitecture(deploymentType, architecture, session),
                Category = "Device",
                RequirementDefinition = session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", 3))
            };
        }

        private static string ParseProcessorArchitecture(ASCMDeploymentType deploymentType, string architecture, Session session)
        {
            // These strings are matched against AuthoringScopeId, so only operating systems in
            // these scopes can appear in the requirement.
            var osInclude = new[]
            {
                "Windows 8",
                "Windows 8.1",
                "Windows Server 2012",
                "Windows Server 2012 R2",
                "Windows Server 2016",
                Win10Higher
            };
            var packageMetaData = deploymentType.PackageData.Where(x => x.EntityKey == "IsMobileApp").FirstOrDefault();
            var isMobileApp = false;
            if (packageMetaData != null)
            {
                // Any value other than "true" or "false" (case-insensitive) fails to parse and
                // leaves isMobileApp false.
                bool.TryParse(packageMetaData.EntityValue, out isMobileApp);
            }
            var inOperator = new InOperator("AuthoringScopeId", osInclude);
            var operatingSystems = new XPCollection<ASCMOperatingSystem>(session, inOperator);
            ProcessorArchitecture processorArch;
            // If the text names no member, the result is every listed OS whose logical name
            // contains "x86_". A numeric string parses without matching a member and lands in the
            // default branch of GetOSByArchitecture.
            if (!Enum.TryParse(architecture, true, out processorArch))
            {
                return string.Join(",", operatingSystems.Where(os => os.LogicalName.Contains("x86_")).Select(os => os.LogicalName));
            }
            // The mobile check comes after a successful parse, so a mobile app with a known
            // architecture gets only WindowsPhone systems, whatever that architecture is.
            if (isMobileApp)
            {
                operatingSystems.Filter = new BinaryOperator("CategoryType", "WindowsPhone");
                return string.Join(",", operatingSystems.Select(os => os.LogicalName));
            }

            return GetOSByArchitecture(operatingSystems, processorArch);
        }

        private static string GetOSByArchitecture(XPCollection<ASCMOperatingSystem> osCollection, ProcessorArchitecture arch)
        {
            switch (arch)
            {
                case ProcessorArchitecture.X86:
                    // X86 keeps every non-phone OS, both 32-bit and 64-bit. X64 also drops names
                    // containing "x86". NEUTRAL keeps all of them, phones included.
                    var x86Operating = osCollection.Where(os => !os.CategoryType.Contains("WindowsPhone"));
                    return string.Join(",", x86Operating.Select(os => os.LogicalName));
                case ProcessorArchitecture.X64:
                    var x64Operating = osCollection.Where(os => !os.LogicalName.Contains("x86") && !os.CategoryType.Contains("WindowsPhone"));
                    return string.Join(",", x64Operating.Select(os => os.LogicalName));
                case ProcessorArchitecture.NEUTRAL:
                    return string.Join(",", osCollection.Select(os => os.LogicalName));
                case ProcessorArchitecture.ARM:
                    // Contains is case-sensitive, so only names containing upper-case "ARM" match.
                    var armOperating = osCollection.Where(os => os.LogicalName.Contains("ARM"));
                    return string.Join(",", armOperating.Select(os => os.LogicalName));
                default:
                    return string.Join(",", osCollection.Where(os => os.LogicalName.Contains("x86")).Select(os => os.LogicalName));
            }
        }

        public ASCMMsixInstaller() : base(Session.DefaultSession)
        {
        }

        public ASCMMsixInstaller(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Ties this installer to its property values through the named association. UserExperience
        /// and GetInstallerProperty both read this collection.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMMsixInstaller")]
        public XPCollection<ASCMPropertyValue> Properties
        {
            get { return GetCollection<ASCMPropertyValue>(nameof(Properties)); }
        }
    }
}
