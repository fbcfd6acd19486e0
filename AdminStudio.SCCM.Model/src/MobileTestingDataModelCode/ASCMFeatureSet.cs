/*
 * Defines a feature set in two forms. One is serializable and non-persistent and is filled from
 * stored procedure results. The other is an XPObject mapped to the ASCMFeatureSet table. The
 * persistent form inherits its Oid key from XPObject and adds SetType and VendorCode, which the
 * non-persistent form lacks; the non-persistent form has its own OID property instead. Both forms
 * carry PkgRowID_ as a plain integer.
 */
using System;
using AdminStudio.TestCenter;
using AdminStudio.Utilities.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public class ASCMFeatureSet
    {
        #region Public Properties

        public int PkgRowID_ { get; set; }

        /// <summary>
        /// OID is an ordinary property, not an XPO key. The mobile base class mapping fills it from
        /// result column 0.
        /// </summary>
        public int OID { get; set; }

        public string Vendor { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        #endregion    // Public Properties
    }

    [Persistent("ASCMFeatureSet")]
    public class ASCMFeatureSetPersistent : XPObject
    {
        #region Fields

        int fPkgRowID_;
        int fSetType;
        string fVendor;
        string fName;
        string fVendorCode;
        string fVersion;
        string fDescription;

        #endregion    // Fields

        #region Constructors

        /// <summary>
        /// With no session, the object uses XPO's default session.
        /// </summary>
        public ASCMFeatureSetPersistent()
        {
        }

        public ASCMFeatureSetPersistent(Session session)
            : base(session)
        {
        }

        #endregion    // Constructors

        #region Overrides

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #endregion    // Overrides

        #region Public Properties

        public int PkgRowID_
        {
            get { return fPkgRowID_; }

            // SetPropertyValue stores the value and reports the change to the session, so the row
            // is updated on commit.
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }

        public int SetType
        {
            get { return fSetType; }

            set { SetPropertyValue("SetType", ref fSetType, value); }
        }

        /// <summary>
        /// Each Size attribute sets that column's length, from 25 for VendorCode up to 4000 for
        /// Description.
        /// </summary>
        [Size(50)]
        public string Vendor
        {
            get { return fVendor; }

            set { SetPropertyValue("Vendor", ref fVendor, value); }
        }

        [Size(250)]
        public string Name
        {
            get { return fName; }

            set { SetPropertyValue("Name", ref fName, value); }
        }

        [Size(25)]
        public string VendorCode
        {
            get { return fVendorCode; }

            set { SetPropertyValue("VendorCode", ref fVendorCode, value); }
        }

        [Size(50)]
        public string Version
        {
            get { return fVersion; }

            set { SetPropertyValue("Version", ref fVersion, value); }
        }

        [Size(4000)]
        public string Description
        {
            get { return fDescription; }

            set { SetPropertyValue("Description", ref fDescription, value); }
        }

        #endregion    // Public Properties
    }
}
