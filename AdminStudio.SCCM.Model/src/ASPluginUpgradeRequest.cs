/*
 * Records one plugin upgrade request per row: the plugin and package it concerns, the plugin
 * version, a status text, the upgrade date and an outcome description. The references to
 * ASCMSupportedPackageTypes and ASCMPackage are XPO associations, so each pairs with a collection
 * carrying the same association name on that class.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;

    public class ASPluginUpgradeRequest : XPObject
    {
        private ASCMSupportedPackageTypes fPluginRowId;
        private string fPluginVersion;
        private ASCMPackage fPkgRowId_;
        private string fUpgradeStatus;
        private DateTime fDateUpgraded;
        private string fUpgradeStatusDescription;

        public ASPluginUpgradeRequest() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASPluginUpgradeRequest(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [Association("ASPluginUpgradeRequestReferencesASCMSupportedPackageTypes")]
        public ASCMSupportedPackageTypes PluginRowId
        {
            get
            {
                return this.fPluginRowId;
            }
            set
            {
                base.SetPropertyValue<ASCMSupportedPackageTypes>("PluginRowId", ref this.fPluginRowId, value);
            }
        }

        /// <summary>
        /// Size(15) limits PluginVersion to 15 characters, and Size(0x19) limits UpgradeStatus to
        /// 25. The setters pass longer strings through untrimmed.
        /// </summary>
        [Size(15)]
        public string PluginVersion
        {
            get
            {
                return this.fPluginVersion;
            }
            set
            {
                base.SetPropertyValue<string>("PluginVersion", ref this.fPluginVersion, value);
            }
        }

        [Association("ASPluginUpgradeRequestReferencesASCMPackage")]
        public ASCMPackage PkgRowId_
        {
            get
            {
                return this.fPkgRowId_;
            }
            set
            {
                base.SetPropertyValue<ASCMPackage>("PkgRowId_", ref this.fPkgRowId_, value);
            }
        }

        [Size(0x19)]
        public string UpgradeStatus
        {
            get
            {
                return this.fUpgradeStatus;
            }
            set
            {
                base.SetPropertyValue<string>("UpgradeStatus", ref this.fUpgradeStatus, value);
            }
        }

        /// <summary>
        /// DateUpgraded is a non-nullable DateTime, so a request always holds a date. Until code
        /// sets it, that date is DateTime.MinValue.
        /// </summary>
        public DateTime DateUpgraded
        {
            get
            {
                return this.fDateUpgraded;
            }
            set
            {
                base.SetPropertyValue<DateTime>("DateUpgraded", ref this.fDateUpgraded, value);
            }
        }

        /// <summary>
        /// Why the upgrade ended as it did; empty unless it failed.
        /// </summary>
        [Size(255)]
        public string UpgradeStatusDescription
        {
            get
            {
                return this.fUpgradeStatusDescription;
            }
            set
            {
                base.SetPropertyValue<string>("UpgradeStatusDescription", ref this.fUpgradeStatusDescription, value);
            }
        }
    }
}
