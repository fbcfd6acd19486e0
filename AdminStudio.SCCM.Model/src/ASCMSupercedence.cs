/*
 * Persists one supersedence link between a replacing deployment type and package and the item they
 * supersede. IDs come from one of two places. When SupercededDT has an Application (the catalog
 * case), they are resolved from that deployment type per connection name. Otherwise the strings
 * stored on the record are used. CreateSupersedence builds a record from a SupersedenceHelper, and
 * CreateHelper builds a helper back from a record. The display properties either read the catalog
 * objects or split stored "id|name" strings.
 */
using AdminStudio.Utilities;
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    public class ASCMSupercedence : XPObject
    {
        /// <summary>
        /// Creates the object in the given session but does not save it. SupercededDT and
        /// SupercededPackage stay null, so the Get* methods return the stored strings until a
        /// caller sets SupercededDT.
        /// </summary>
        public static ASCMSupercedence CreateSupersedence(Session session, ASCMPackage package, ASCMDeploymentType deploymentType, SupersedenceHelper supersedenceHelper)
        {
            ASCMSupercedence supercedence = new ASCMSupercedence(session)
            {
                DeploymentType = deploymentType,
                Package = package,
                Uninstall = supersedenceHelper.Uninstall,
                ApplicationID = supersedenceHelper.ApplicationID,
                ApplicationScopeID = supersedenceHelper.ApplicationScopeID,
                SupercedenceID = supersedenceHelper.SupersedenceID,
                SupercedenceScopeID = supersedenceHelper.SupersedenceScopeID,
                Source = supersedenceHelper.Source
            };

            return supercedence;
        }

        /// <summary>
        /// For catalog records ApplicationScopeID is filled from GetSupersedenceScopeID, so it gets
        /// the same value as SupersedenceScopeID; otherwise the stored ApplicationScopeID is kept.
        /// </summary>
        public SupersedenceHelper CreateHelper(string connectionName)
        {
            // Example for a non-catalog record with ApplicationID "A1|Office": the helper gets
            // ApplicationID "A1" and the stored scope IDs. For a catalog record every ID is looked
            // up for connectionName.
            SupersedenceHelper helper = new SupersedenceHelper
            {
                Uninstall = Uninstall,                
                ApplicationID = GetApplicationID(connectionName),
                ApplicationScopeID = IsSupersedenceFromCatalog() ? GetSupersedenceScopeID(connectionName) : ApplicationScopeID,

                SupersedenceID = GetSupersedenceID(connectionName),
                SupersedenceScopeID = GetSupersedenceScopeID(connectionName),
                Source = Source
            };

            return helper;
        }

        public string Application
        {
            // Catalog records return the superseded application's name. Otherwise ApplicationID is
            // split on "|" with empty pieces dropped: "A1|Office" gives "Office", "A1" gives "A1",
            // and "a|b|c" or "|Office" give the whole string back, because only exactly two pieces
            // are accepted.
            get
            {
                if (SupercededDT != null && SupercededDT.Application != null)
                    return SupercededDT.Application.Name;

                string[] items = ApplicationID.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                if (items.Length == 2)
                    return items[1];

                return ApplicationID;
            }
        }

        public string OldDeploymentType
        {
            // The catalog test checks Application, but the text is built from SupercededDT.Package
            // and Installer, so that package must also be set. Otherwise ApplicationScopeID is
            // split exactly as in Application.
            get
            {
                if (SupercededDT != null && SupercededDT.Application != null)
                    return string.Format("{0} [{1}]", SupercededDT.Package.ProductName, SupercededDT.Installer);

                string[] items = ApplicationScopeID.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                if (items.Length == 2)
                    return items[1];

                return ApplicationScopeID;
            }
        }

        public string ReplacementDeploymentType
        {
            // Needs DeploymentType and its Package to be set; it is formatted like the catalog
            // case of OldDeploymentType.
            get { return string.Format("{0} [{1}]", DeploymentType.Package.ProductName, DeploymentType.Installer); }
        }

        /// <summary>
        /// connectionName matters only in the catalog branch; otherwise the stored SupercedenceID
        /// is returned as is.
        /// </summary>
        public string GetSupersedenceID(string connectionName)
        {
            if (!IsSupersedenceFromCatalog())
            {
                return SupercedenceID;
            }
            else
            {
                return SupercededDT.GetDeploymentIDByConnectionName(connectionName);
            }
        }

        public string GetSupersedenceScopeID(string connectionName)
        {
            if (!IsSupersedenceFromCatalog())
            {
                return SupercedenceScopeID;
            }
            else
            {
                return SupercededDT.GetScopeIDByConnectionName(connectionName);
            }
        }

        /// <summary>
        /// Unlike the Application property, this keeps everything before the first "|": "A1|Office"
        /// and "a|b|c" give "A1" and "a", "|Office" gives an empty string, and a string with no
        /// separator is returned whole.
        /// </summary>
        public string GetApplicationID(string connectionName)
        {
            if (!IsSupersedenceFromCatalog())
            {
                int separatorIndex = ApplicationID.IndexOf('|');
                if (separatorIndex < 0)
                    return ApplicationID;
                return ApplicationID.Substring(0, separatorIndex);
            }
            else
            {
                return this.SupercededDT.Application.GetApplicationIDByConnectionName(connectionName);
            }
        }

        /// <summary>
        /// Used by all three Get* methods and CreateHelper. Application and OldDeploymentType
        /// repeat the same test inline, so changing it here alone would make them disagree.
        /// </summary>
        private bool IsSupersedenceFromCatalog() => (SupercededDT != null && SupercededDT.Application != null);

        public ASCMSupercedence(Session session) : base(session) { }
        public ASCMSupercedence() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }

        /// <summary>
        /// The two ASCMDeploymentType and two ASCMPackage references are told apart by their
        /// association names, the second of each ending in "1"; each name must match its
        /// counterpart on the other class.
        /// </summary>
        [Association("ASCMSupercedenceReferencesASCMDeploymentType")]
        public ASCMDeploymentType DeploymentType { get { return fDeploymentType; } set { SetPropertyValue("DeploymentType", ref fDeploymentType, value); } }
        private ASCMDeploymentType fDeploymentType;

        [Association("ASCMSupercedenceReferencescstblPackage")]
        public ASCMPackage Package { get { return fPackage; } set { SetPropertyValue("Package", ref fPackage, value); } }
        private ASCMPackage fPackage;

        [Association("ASCMSupercedenceReferencescstblPackage1")]
        public ASCMPackage SupercededPackage { get { return fSupercededPackage; } set { SetPropertyValue("SupercededPackage", ref fSupercededPackage, value); } }
        private ASCMPackage fSupercededPackage;

        bool fUninstall;
        public bool Uninstall { get { return fUninstall; } set { SetPropertyValue("Uninstall", ref fUninstall, value); } }

        /// <summary>
        /// ApplicationID and ApplicationScopeID allow 255 characters; the two Supercedence* strings
        /// have no Size and get XPO's default length.
        /// </summary>
        [Size(255)]
        public string ApplicationID { get { return fApplicationID; } set { SetPropertyValue("ApplicationID", ref fApplicationID, value); } }
        string fApplicationID;

        [Size(255)]
        public string ApplicationScopeID { get { return fApplicationScopeID; } set { SetPropertyValue("ApplicationScopeID", ref fApplicationScopeID, value); } }
        string fApplicationScopeID;

        public string SupercedenceID { get { return fSupercedenceID; } set { SetPropertyValue("SupercedenceID", ref fSupercedenceID, value); } }
        string fSupercedenceID;

        public string SupercedenceScopeID { get { return fSupercedenceScopeID; } set { SetPropertyValue("SupercedenceScopeID", ref fSupercedenceScopeID, value); } }
        string fSupercedenceScopeID;

        [Association("ASCMSupercedenceReferencesASCMDeploymentType1")]
        public ASCMDeploymentType SupercededDT { get { return fSupercededDT; } set { SetPropertyValue("SupercededDT", ref fSupercededDT, value); } }
        private ASCMDeploymentType fSupercededDT;

        [Size(50)]
        public PackageSource Source { get { return fSource; } set { SetPropertyValue("Source", ref fSource, value); } }
        PackageSource fSource;
    }
}
