/*
 * Models an Appx installer. It reads identity values of the first deployment type's package from
 * stored package data, exposes them as detection-method rows, and creates a default operating
 * system requirement. CreateDefaultAppxRequirements takes the package's
 * IdentityProcessorArchitecture value and chooses candidate systems by package flag and mobile
 * flag. It then filters those systems by architecture and stores the comma-joined logical names on
 * a OneOf device requirement. Each identity property runs a fresh database lookup when it is read.
 */
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMAppxInstaller : ASCMInstaller
    {
        private const string Win10Higher = "Windows 10";

        public XPCollection<ASCMPropertyValue> UserExperience 
        { get 
            {
                return new XPCollection<ASCMPropertyValue>(Properties, new BinaryOperator("Property.Class", "ASCMAppxUserExperience")); 
            } 
        }
        public string IdentityName
        {
            get
            {
                return GetEntityValueByKey("IdentityName");
            }
        }
        public string IdentityProcessorArchitecture
        {
            get
            {
                return GetEntityValueByKey("IdentityProcessorArchitecture");
            }
        }
        public string IdentityPublisher
        {
            get
            {
                return GetEntityValueByKey("IdentityPublisher");
            }
        }
        public string IdentityResourceId
        {
            get
            {
                return GetEntityValueByKey("IdentityResourceId");
            }
        }
        public string IdentityVersion
        {
            get
            {
                return GetEntityValueByKey("IdentityVersion");
            }
        }

        /// <summary>
        /// Looks up package data by key for the first deployment type's package, so DeploymentTypes
        /// must hold at least one entry; a missing row gives an empty string rather than null.
        /// </summary>
        private string GetEntityValueByKey(string key)
        {
            ASCMPackageData pdata = Session.FindObject<ASCMPackageData>
                (new BinaryOperator("EntityKey", key) &
                                      new BinaryOperator("PkgRowID_", DeploymentTypes[0].Package));

            if (pdata != null)
                return pdata.EntityValue;

            return string.Empty;
        }  

        /// <summary>
        /// Builds five rows on each read, one per identity value, so each read of this property
        /// issues five separate lookups.
        /// </summary>
        public List<DetectionMethodAppxHelper> DetectionMethodAppX
        {
            get
            {
                List<DetectionMethodAppxHelper> items = new List<DetectionMethodAppxHelper>()
                {
                    new DetectionMethodAppxHelper { Property = "Name", Value = IdentityName },
                    new DetectionMethodAppxHelper { Property = "Publisher", Value = IdentityPublisher },
                    new DetectionMethodAppxHelper { Property = "Version", Value = IdentityVersion },
                    new DetectionMethodAppxHelper { Property = "Resource Id", Value = IdentityResourceId },
                    new DetectionMethodAppxHelper { Property = "Processor architecture", Value = IdentityProcessorArchitecture },
                };

                return items;
            }
        }

        public override string GetInstallerProperty(string propertyName)
        {
            // Returns the value of the first property value with that name, or an empty string
            // when none matches.
            var propertyValue = this.Properties.FirstOrDefault(pv => pv.PropertyName == propertyName);
            if (propertyValue == null)
                return string.Empty;

            return propertyValue.Value;
        }

        public override string ToString()
        {
            return nameof(InstallerType.Appx);
        }

        public override void CreateInstallerProperties(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string> defaultPropertyValues)
        {
            base.CreateInstallerProperties(application, deploymentType, defaultPropertyValues);

            CreateDefaultProperties(application, deploymentType, "ASCMAppxInstaller", defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, "ASCMAppxUserExperience", defaultPropertyValues);
        }

        public static void CreateDefaultAppxRequirements(ASCMDeploymentType deploymentType, UnitOfWork uow)
        {
            string entityKey = "IdentityProcessorArchitecture";

            string architecture = ASCMPackageData.GetEntityValueByKey(uow, entityKey, deploymentType.Package.RowID);

            // No architecture value means no requirement is created.
            if(!string.IsNullOrEmpty(architecture))
            {
                CreateRequirement(architecture, deploymentType, uow);
            }
        }

        private static void CreateRequirement(string architecture, ASCMDeploymentType deploymentType, Session session)
        {
            ASCMRequirement requirement = new ASCMRequirement(session);
            requirement.DeploymentType = deploymentType;
            requirement.Package = deploymentType.Package;
            requirement.Operator = ASExpressionOperator.OneOf;
            // The Value is the comma-joined list of logical names, and the definition is the one
            // whose LogicalName equals LogicalName.OperatingSystem.
            requirement.Value = ParseProcessorArchitecture(deploymentType, architecture, session);
            requirement.Category = "Device";
            requirement.RequirementDefinition = session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", LogicalName.OperatingSystem));
        }

        //wp supports windows 10/8/8.1...others can only support windows phone 8.1
        private static string ParseProcessorArchitecture(ASCMDeploymentType deploymentType, string architecture, Session session)
        {
            string[] wpOS = { "Windows 8", "Windows 8.1", "Windows Server 2012", "Windows Server 2012 R2", "Windows Server 2016", Win10Higher };
            string[] windowsPhoneOS = { "Windows Phone", Win10Higher };
            string[] windowsServer = {"Windows Server 2016", Win10Higher};

            ASCMPackageData pkgData
                = deploymentType.PackageData.Where(x => x.EntityKey == "IsMobileApp").FirstOrDefault();
            bool isMobile = false;
            if(pkgData != null)
                bool.TryParse(pkgData.EntityValue, out isMobile);

            string[] targetOSs;
            // The package flag takes priority: an eptAppxC package targets the server list even if
            // it is marked as mobile; otherwise mobile apps target phone systems and all other
            // apps target the desktop and server list.
            if (deploymentType.Package.Flags == AdminStudio.Utilities.PackageType.eptAppxC)
            {
                targetOSs = windowsServer;
            }
            else 
            if (isMobile)
                targetOSs = windowsPhoneOS;
            else            
                targetOSs = wpOS;
                        
            // The three arrays hold AuthoringScopeId values, and the chosen array limits which
            // operating system records are loaded.
            XPCollection<ASCMOperatingSystem> collOS = new XPCollection<ASCMOperatingSystem>(session, new InOperator("AuthoringScopeId", targetOSs));
            ProcessorArchitecture arch;
            // Enum.TryParse matches member names regardless of letter case, so "x64" and "neutral"
            // parse; text that fails to parse falls back to systems whose logical name contains
            // x86_.
            if (!System.Enum.TryParse(architecture, true, out arch))
                return string.Join(",", collOS.Where(os => os.LogicalName.Contains("x86_")).Select(os => os.LogicalName));

            if (isMobile)
            {
                // For mobile apps the architecture is not used: the filter keeps only loaded
                // records of category WindowsPhone, and their names are returned.
                collOS.Filter = new BinaryOperator("CategoryType", "WindowsPhone");
                return string.Join(",", collOS.Select(os => os.LogicalName));
            }

            return GetOSByArchitecture(collOS, arch);
        }

        private static string GetOSByArchitecture(XPCollection<ASCMOperatingSystem> osCollection, ProcessorArchitecture arch)
        {
            // For example, X86 returns every non-phone candidate, X64 also drops names containing
            // x86, and ARM keeps only names containing ARM.
            switch(arch)
            {
                case ProcessorArchitecture.X86:
                    var winOS = osCollection.Where(os => !os.CategoryType.Contains("WindowsPhone"));
                    return string.Join(",", winOS.Select(os => os.LogicalName));

                case ProcessorArchitecture.X64:
                    winOS = osCollection.Where(os => !os.LogicalName.Contains("x86") && !os.CategoryType.Contains("WindowsPhone"));
                    return string.Join(",", winOS.Select(os => os.LogicalName));

                case ProcessorArchitecture.NEUTRAL:
                    return string.Join(",", osCollection.Select(os => os.LogicalName));

                case ProcessorArchitecture.ARM:
                    winOS = osCollection.Where(os => os.LogicalName.Contains("ARM"));
                    return string.Join(",", winOS.Select(os => os.LogicalName));

                // Reached by a numeric string that Enum.TryParse accepts without naming a member,
                // such as "7"; it returns the systems whose names contain x86.
                default:
                    return string.Join(",", osCollection.Where(os => os.LogicalName.Contains("x86")).Select(os => os.LogicalName));
            }
        }

        /// <summary>
        /// Parsing matches these member names, not the Description text.
        /// </summary>
        public enum ProcessorArchitecture
        {
            [System.ComponentModel.Description("x64")]
            X64,

            [System.ComponentModel.Description("x64,x86")]
            X86,

            [System.ComponentModel.Description("x64,x86,ARM")]
            NEUTRAL,

            [System.ComponentModel.Description("ARM")]
            ARM
        }

        #region Constructor

        public ASCMAppxInstaller(Session session) : base(session) { }

        /// <summary>
        /// Uses XPO's default session for callers that do not pass one.
        /// </summary>
        public ASCMAppxInstaller() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

        }

        #endregion

        #region Persistent Properties

        [Association("ASCMPropertyValueReferencesASCMAppxInstaller", typeof(ASCMPropertyValue))]
        public XPCollection<ASCMPropertyValue> Properties
        {
            // GetCollection returns the collection XPO keeps for the link to ASCMPropertyValue,
            // which both UserExperience and GetInstallerProperty read.
            get { return GetCollection<ASCMPropertyValue>("Properties"); }
        }

        #endregion
    }
}
