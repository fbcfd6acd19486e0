using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Linq;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// A persisted installer exit code for a deployment type. Value is stored as a decimal string,
    /// and CodeType as the enum's description text.
    /// </summary>
    public class ASCMReturnCodes : XPObject
    {
        // Fields...
        ASCMInstaller fInstaller;
        ASCMPackage fPackage;
        string fValue;
        string fCodeType;
        string fName;
        string fDescription;

        //BEGIN Interface Methods//

        /// <summary>
        /// Creates the return code.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="deploymentType">Type of the deployment.</param>
        /// <param name="returnCodeData">The return code data.</param>
        /// <returns></returns>
        public static ASCMReturnCodes CreateReturnCode(Session session, ASCMDeploymentType deploymentType, ReturnCodeHelper returnCodeData)
        {
            // The new object is only attached to the session here; it is not saved until the
            // caller commits that session or unit of work.
            return new ASCMReturnCodes(session)
            {
                Value = returnCodeData.Value.ToString(),
                CodeType = returnCodeData.CodeType.ToDescription(),
                Name = returnCodeData.Name,
                Description = returnCodeData.Description,
                Package = deploymentType.Package,
                Installer = deploymentType.Installer
            };
        }

        /// <summary>
        /// Creates a return code.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="deploymentType"></param>
        /// <param name="value"></param>
        /// <param name="codeType"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static ASCMReturnCodes CreateReturnCode(Session session, ASCMDeploymentType deploymentType,
                                                       int value,
                                                       ReturnCodeTypes codeType,
                                                       string name = "",
                                                       string description = "")
        {
            return CreateReturnCode(session, deploymentType, new ReturnCodeHelper { Value= value, CodeType = codeType, Name = name, Description = description });
        }

        /// <summary>
        /// Creates the helper.
        /// </summary>
        /// <returns></returns>
        public ReturnCodeHelper CreateHelper()
        {
            // This reverses the storage conversion. int.Parse throws on a Value that is not
            // numeric, and the description lookup relies on CodeType holding a known description.
            return new ReturnCodeHelper
            {
                Value = int.Parse(Value),
                Name = Name,
                Description = Description,
                CodeType = AdminStudio.Utilities.Provider.GeneralUtilities.GetEnumFromDescription<ReturnCodeTypes>(this.CodeType)
            };
        }

        /// <summary>
        /// Creates the default return codes.
        /// </summary>
        /// <param name="deploymentType">Type of the deployment.</param>
        /// <param name="uow">The uow.</param>
        public static void CreateDefaultReturnCodes(ASCMDeploymentType deploymentType, UnitOfWork uow)
        {
            // Appx and Msix installers get their own two fast-return codes instead of the standard
            // installer set.
            if ((deploymentType.Installer is ASCMAppxInstaller) || (deploymentType.Installer is ASCMMsixInstaller))
            {
                CreateReturnCode(uow, deploymentType, 15605, ReturnCodeTypes.FastRetry);
                CreateReturnCode(uow, deploymentType, 15618, ReturnCodeTypes.FastRetry);
            }
            else
            {
                // These are the usual Windows Installer exit codes: 0 and 1707 mean success, 3010
                // requests a soft reboot, 1641 a hard reboot, and 1618 means another install is
                // running, which is a fast return.
                CreateReturnCode(uow, deploymentType, 0, ReturnCodeTypes.Success);
                CreateReturnCode(uow, deploymentType, 1707, ReturnCodeTypes.Success);
                CreateReturnCode(uow, deploymentType, 3010, ReturnCodeTypes.SoftReboot);
                CreateReturnCode(uow, deploymentType, 1641, ReturnCodeTypes.HardReboot);
                CreateReturnCode(uow, deploymentType, 1618, ReturnCodeTypes.FastRetry);
            }
        }

        //END Interface Methods

        //BEGIN Persistent Properties//

        #region Installer
        /// <summary>
        /// Gets or sets the installer.
        /// </summary>
        /// <value>The installer.</value>
        [Association("ASCMReturnCodesReferencesASCMInstaller")]
        public ASCMInstaller Installer
        {
            get
            {
                return fInstaller;
            }
            set
            {
                SetPropertyValue("Installer", ref fInstaller, value);
            }
        }

        #endregion

        #region Package
        /// <summary>
        /// Gets or sets the package.
        /// </summary>
        /// <value>The package.</value>
        [Association("ASCMReturnCodesReferencescstblPackage")]
        public ASCMPackage Package
        {
            get
            {
                return fPackage;
            }
            set
            {
                SetPropertyValue("Package", ref fPackage, value);
            }
        }

        #endregion

        #region Value
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [Size(255)]
        public string Value
        {
            get
            {
                return fValue;
            }
            set
            {
                SetPropertyValue("Value", ref fValue, value);
            }
        }

        #endregion

        #region CodeType
        /// <summary>
        /// Gets or sets the type of the code.
        /// </summary>
        /// <value>The type of the code.</value>
        [Size(255)]
        public string CodeType
        {
            get
            {
                return fCodeType;
            }
            set
            {
                SetPropertyValue("CodeType", ref fCodeType, value);
            }
        }
        #endregion

        #region Name
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Size(255)]
        public string Name
        {
            get
            {
                return fName;
            }
            set
            {
                SetPropertyValue("Name", ref fName, value);
            }
        }
        #endregion

        #region Description
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [Size(255)]
        public string Description
        {
            get
            {
                return fDescription;
            }
            set
            {
                SetPropertyValue("Description", ref fDescription, value);
            }
        }
        #endregion

        //END Persistent Properties//

        public ASCMReturnCodes(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMReturnCodes()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();
        }

    }
}
