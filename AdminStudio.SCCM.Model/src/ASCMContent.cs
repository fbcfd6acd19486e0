/*
 * Links a package to an installer and creates the property values its content needs for an
 * application. CreateDefaultProperties picks a property class from the package type and loads
 * every property definition of that class. For each definition, it either reuses a matching value
 * for the same application and package or creates a new one with a default. Values found by the
 * lookup are attached to this content as well.
 */
using System;
using System.Collections.Generic;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMContent : XPObject
    {
        #region Persistent properties 

        /// <summary>
        /// Installer and Package tie this row to an installer and its package; setting either goes
        /// through SetPropertyValue, so XPO tracks the change.
        /// </summary>
        private ASCMInstaller fInstaller;
        [Association("ASCMContentReferencesASCMInstaller")]
        public ASCMInstaller Installer
        {
            get { return fInstaller; }
            set { SetPropertyValue("Installer", ref fInstaller, value); }
        }

        private ASCMPackage fPackage;
        [Association("ASCMContentReferencescstblPackage")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set { SetPropertyValue("Package", ref fPackage, value); }
        }
        #endregion

        public void CreateDefaultProperties(ASCMApplication application, Dictionary<string, string> defaultValues)
        {
            // True only for eptAppV, and the loop below reads it when deciding which definitions
            // to keep.
            bool isAppLink = false;
            string className;

            // Each package type maps to one property class: both Appx flags share ASCMAppxContent,
            // and EXE and PS1 share ASCMScriptContent.
            switch (Package.Flags)
            {
                case PackageType.eptMSI:
                    className = "ASCMMsiContent";
                    break;

                case PackageType.eptEXE:
                case PackageType.eptPS1:
                    className = "ASCMScriptContent";
                    break;

                case PackageType.eptAppx: //Win8 phone 8.x OR Win10 OR Win10 for UWP
                case PackageType.eptAppxC:
                    className = "ASCMAppxContent";
                    break;

                case PackageType.eptAppV:
                    isAppLink = true;
                    className = "ASCMAppvContent";
                    break;

                case PackageType.eptIOS:
                    className = "ASCMIpaContent";
                    break;

                case PackageType.eptAPK:
                    className = "ASCMApkContent";
                    break;

                case PackageType.eptAPKDL:
                    className = "ASCMApkDeepLinkContent";
                    break;

                case PackageType.eptIOSDL:
                    className = "ASCMIpaDeepLinkContent";
                    break;

                case PackageType.eptAPPXDL:
                    className = "ASCMAppxDeepLinkContent";
                    break;

                case PackageType.eptXAPDL:
                    className = "ASCMXapDeepLinkContent";
                    break;

                case PackageType.eptMSIX:
                    className = "ASCMMsixContent";
                    break;

                default:
                    // A flag with no mapping stops the method before any property value is
                    // created, and the message names that flag.
                    throw new System.InvalidOperationException(string.Format("Package is not a known type for which content can be created: {0}", Package.Flags));
            }

            // The using block disposes the collection of property definitions once the loop ends.
            using (XPCollection<ASCMProperty> coll = new XPCollection<ASCMProperty>(Session, new BinaryOperator("Class", className)))
            {
                foreach (ASCMProperty item in coll)
                {
                    if (item.Name == "OnFastNetwork" || item.Name == "RequireLoad")
                    {
                        // Only include the OnFastNetwork and RequireLoad properties for AppLink packages
                        if (!isAppLink)
                        {
                            continue;
                        }
                    }

                    // Looks for a value of this property and application whose installer reference
                    // of any kind, or content reference, has a key equal to the package RowID; the
                    // first match is reused.
                    ASCMPropertyValue value = Session.FindObject<ASCMPropertyValue>(new BinaryOperator("Property", item.Oid) &
                        new BinaryOperator("Application", application) & 
                        (new BinaryOperator("MsiInstaller", this.Package.RowID) |
                         new BinaryOperator("ScriptInstaller", this.Package.RowID) |
                         new BinaryOperator("IpaInstaller", this.Package.RowID) |
                         new BinaryOperator("AppxInstaller", this.Package.RowID) |
                         new BinaryOperator("ApkInstaller", this.Package.RowID) |
                         new BinaryOperator("ApkDeepLinkInstaller", this.Package.RowID) |
                         new BinaryOperator("IpaDeepLinkInstaller", this.Package.RowID) |
                         new BinaryOperator("AppxDeepLinkInstaller", this.Package.RowID) |
                         new BinaryOperator("MsixInstaller", this.Package.RowID) |
                         new BinaryOperator("Content", this.Package.RowID)));
                    // A new value is linked to this content and filled in by PopulateDefaultValue,
                    // which receives the caller's map of default values.
                    if (value == null)
                    {
                        value = new ASCMPropertyValue(Session)
                        {
                            Property = item,
                            Application = application,
                            Content = this
                        };

                        value.PopulateDefaultValue(application, Package, defaultValues);
                    }
                    else
                        value.Content = this;
                }
            }
        }

        #region Constructors

        public ASCMContent(Session session) : base(session) { }

        /// <summary>
        /// Binds the object to XPO's default session when no session is given.
        /// </summary>
        public ASCMContent() : base(Session.DefaultSession) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

        }
        #endregion

        #region Persistent Associations
        /// <summary>
        /// Holds the values that CreateDefaultProperties creates or reattaches through their
        /// Content link.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMContent", typeof(ASCMPropertyValue))]
        public XPCollection<ASCMPropertyValue> Properties
        {
            get { return GetCollection<ASCMPropertyValue>("Properties"); }
        }
        #endregion
    }
}
