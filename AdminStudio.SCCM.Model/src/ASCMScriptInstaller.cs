using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.Win32;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Class for Script Installations.
    /// </summary>
    public class ASCMScriptInstaller : ASCMInstaller
    {
        //BEGIN Custom Members//
        /// <summary>
        /// Gets the programs.
        /// </summary>
        /// <value>The programs.</value>
        public XPCollection<ASCMPropertyValue> Programs
        {
            // Each read builds a new filtered view over Properties, limited to property
            // definitions of class ASCMScriptInstaller.
            get { return new XPCollection<ASCMPropertyValue>(Properties, new BinaryOperator("Property.Class", "ASCMScriptInstaller")); }
        }

        /// <summary>
        /// Gets the user experience.
        /// </summary>
        /// <value>The user experience.</value>
        public XPCollection<ASCMPropertyValue> UserExperience
        {
            // Same filter as Programs, but for user-experience properties.
            get { return new XPCollection<ASCMPropertyValue>(Properties, new BinaryOperator("Property.Class", "ASCMScriptUserExperience")); }
        }

        /// <summary>
        /// Gets the installer property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public override string GetInstallerProperty(string propertyName)
        {
            // Returns the first match by name, so if a name appears more than once the later
            // entries are ignored.
            ASCMPropertyValue propertyValue = this.Properties.FirstOrDefault(pv => pv.PropertyName == propertyName);
            if (propertyValue == null)
            {
                // An unknown property gives an empty string, never null.
                return string.Empty;
            }

            return propertyValue.Value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return InstallerType.Script.ToString();
        }

        //END Custom Members//

        /// <summary>
        /// Adds the product code detection.
        /// </summary>
        /// <param name="package">The package.</param>
        public void AddProductCodeDetection(ASCMPackage package)
        {
            RegistryDetectionMethodHelper helper = new RegistryDetectionMethodHelper
            {
                DetectionType = DetectionTypes.Registry,
                Connector = ConnectorOperator.None,
                RegistryKey = Path.Combine("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", package.ProductCode),
                RegistryValueType = RegistryValueTypes.Version,
                RegistryHive = RegistryHive.LocalMachine,
                RegistryValueName = "ProductVersion",
                CheckExistsOnly = false,
                Value = package.ProductVersion,
                Operator = ASExpressionOperator.IsEquals,
                DataType = "Version"
            };

            // The detection method is created in this installer's own session.
            ASCMDetectionMethod.CreateDetectionMethod(Session, package, this, helper);
        }

        /// <summary>
        /// Adds the file existence detection method.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="is64Bit">if set to <c>true</c> [is64 bit].</param>
        public void AddFileExistenceDetectionMethod(ASCMPackage package, string fileName, string folder, bool is64Bit)
        {
            FileDetectionMethodHelper helper = new FileDetectionMethodHelper
            {
                DetectionType = DetectionTypes.FileSystem,
                FileSystemType = FileSystemTypes.File,
                FileSystemPath = folder,
                FileSystemName = fileName,
                CheckExistsOnly = true,
                Connector = ConnectorOperator.None,
                Is64BitFile = !is64Bit
            };

            ASCMDetectionMethod.CreateDetectionMethod(Session, package, this, helper);
        }

        /// <summary>
        /// Adds the file version detection method.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileVersion">The file version.</param>
        /// <param name="is64Bit">if set to <c>true</c> [is64 bit].</param>
        public void AddFileVersionDetectionMethod(ASCMPackage package, string fileName, string folder, string fileVersion, bool is64Bit)
        {
            FileDetectionMethodHelper fileDetectionMethodHelper = new FileDetectionMethodHelper
            {
                DetectionType = DetectionTypes.FileSystem,
                FileSystemType = FileSystemTypes.File,
                FileSystemPath = folder,
                FileSystemName = fileName,
                CheckExistsOnly = false,
                FileSystemProperty = FileSystemProperties.Version,
                Operator = ASExpressionOperator.IsEquals,
                Value = fileVersion,
                Connector = ConnectorOperator.And,
                Is64BitFile = !is64Bit
            };

            ASCMDetectionMethod.CreateDetectionMethod(Session, package, this, fileDetectionMethodHelper);
        }

        #region Create Intaller Properties
        /// <summary>
        /// Creates the installer properties.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="deploymentType">Type of the deployment.</param>
        public override void CreateInstallerProperties(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string>defaultPropertyValues)
        {
            // The base properties are created first, then the two script property classes that
            // Programs and UserExperience filter on.
            base.CreateInstallerProperties(application, deploymentType, defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, "ASCMScriptInstaller", defaultPropertyValues);
            CreateDefaultProperties(application, deploymentType, "ASCMScriptUserExperience", defaultPropertyValues);
        }
        #endregion

        //BEGIN Persistent Properties//

        #region DetectionMethodType
        /// <summary>
        /// Gets or sets the type of the detection method.
        /// </summary>
        /// <value>The type of the detection method.</value>
        public DetectionMethod DetectionMethodType
        {
            get
            {
                return fDetectionMethodType;
            }
            set
            {
                SetPropertyValue("DetectionMethodType", ref fDetectionMethodType, value);
            }
        }

        /// <summary>
        /// Holder Variable for DetectionMethodType
        /// </summary>
        DetectionMethod fDetectionMethodType;
        #endregion

        //END Persistent Properties//

        //BEGIN Persistent Collections//

        #region DetectionMethods
        /// <summary>
        /// Gets the detection methods.
        /// </summary>
        /// <value>The detection methods.</value>
        [Association("ASCMDetectionMethodReferencesASCMScriptInstaller", typeof(ASCMDetectionMethod))]
        public XPCollection<ASCMDetectionMethod> DetectionMethods
        {
            get
            {
                return GetCollection<ASCMDetectionMethod>("DetectionMethods");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Programs, UserExperience and GetInstallerProperty all read from this collection.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMScriptInstaller", typeof(ASCMPropertyValue))]
        public XPCollection<ASCMPropertyValue> Properties
        {
            get
            {
                return GetCollection<ASCMPropertyValue>("Properties");
            }
        }
        #endregion   

        //END Persistent Collections//
        public ASCMScriptInstaller(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMScriptInstaller()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();
        }

    }
}
