/*
 * Maps two existing AdminStudio database tables, named in the Persistent attributes, onto XPO
 * lightweight objects. XPLiteObject adds no Oid or optimistic-lock columns, so each class declares
 * its own RowID key. ValidationConfiguration records one validation run for a package: its product
 * name, version, path and run date. ValidationResults stores individual rule findings. Both tie to
 * a package only through the integer PkgRowID_, with no XPO association. This means related rows
 * have to be queried by that value.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.TestCenter.DBModel
{
    /// <summary>
    /// The table name comes from the attribute, not from the class name. Renaming the class does
    /// not change the table it reads.
    /// </summary>
    [Persistent("cstblValidationConfiguration")]    // [ADMINSTUDIODB]
    public class ValidationConfiguration : XPLiteObject
    {
        #region Private Fields
        private int fRowID;
        private int fPkgRowID_;
        private string fProductName;
        private string fProductVersion;
        private string fPackagePath;
        private DateTime fRunDate;
        #endregion


        #region Public properties

        /// <summary>
        /// Key(true) makes the database generate the value on save. Before the first commit it
        /// stays 0.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue<int>(@"RowID", ref fRowID, value); }
        }

        /// <summary>
        /// A raw package row ID with no association. XPO will not cascade or check it against the
        /// package table.
        /// </summary>
        public int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<int>(@"PkgRowID_", ref fPkgRowID_, value); }
        }

        [Size(255)]
        public string ProductName
        {
            get { return fProductName; }
            set { SetPropertyValue<string>(@"ProductName", ref fProductName, value); }
        }

        /// <summary>
        /// Has no Size attribute, so XPO uses its default string length of 100 for this column.
        /// </summary>
        public string ProductVersion
        {
            get { return fProductVersion; }
            set { SetPropertyValue<string>(@"ProductVersion", ref fProductVersion, value); }
        }

        [Size(512)]
        public string PackagePath
        {
            get { return fPackagePath; }
            set { SetPropertyValue<string>(@"PackagePath", ref fPackagePath, value); }
        }

        public DateTime RunDate
        {
            get { return fRunDate; }
            set { SetPropertyValue<DateTime>(@"RunDate", ref fRunDate, value); }
        }
        #endregion

        /// <summary>
        /// Only a session constructor exists, so every instance must be created or loaded within an
        /// explicit XPO session.
        /// </summary>
        public ValidationConfiguration(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

    /// <summary>
    /// Each row holds one finding for a package. The same PkgRowID_ repeats across all findings
    /// from that package.
    /// </summary>
    [Persistent("cstblValidationResults")]  // [ADMINSTUDIODB]
    public class ValidationResults : XPLiteObject
    {
        #region Private Fields
        private int fRowID;
        private int fPkgRowID_;
        private int fFlags;
        private string fICERule;
        private string fSeverity;
        private string fErrorString;
        private string fICETable;
        private string fICEColumn;
        private string fICEValue;
        private string fAnnotationString;
        #endregion

        #region Public Propertirties
        /// <summary>
        /// Like ValidationConfiguration.RowID, this key is assigned by the database on save.
        /// </summary>
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue<int>(@"RowID", ref fRowID, value); }
        }

        public int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue<int>(@"PkgRowID_", ref fPkgRowID_, value); }
        }

        public int Flags
        {
            get { return fFlags; }
            set { SetPropertyValue<int>(@"Flags", ref fFlags, value); }
        }


        [Size(72)]
        public string ICERule
        {
            get { return fICERule; }
            set { SetPropertyValue<string>(@"ICERule", ref fICERule, value); }
        }

        /// <summary>
        /// Stored as free text up to 72 characters, not as the Severity enum used by ASTestResult.
        /// Any comparison must therefore work on strings.
        /// </summary>
        [Size(72)]
        public string Severity
        {
            get { return fSeverity; }
            set { SetPropertyValue<string>(@"Severity", ref fSeverity, value); }
        }

        /// <summary>
        /// This column and ICEValue and AnnotationString are capped at 1024 characters.
        /// </summary>
        [Size(1024)]
        public string ErrorString
        {
            get { return fErrorString; }
            set { SetPropertyValue<string>(@"ErrorString", ref fErrorString, value); }
        }

        [Size(255)]
        public string ICETable
        {
            get { return fICETable; }
            set { SetPropertyValue<string>(@"ICETable", ref fICETable, value); }
        }

        [Size(255)]
        public string ICEColumn
        {
            get { return fICEColumn; }
            set { SetPropertyValue<string>(@"ICEColumn", ref fICEColumn, value); }
        }

        [Size(1024)]
        public string ICEValue
        {
            get { return fICEValue; }
            set { SetPropertyValue<string>(@"ICEValue", ref fICEValue, value); }
        }

        [Size(1024)]
        public string AnnotationString
        {
            get { return fAnnotationString; }
            set { SetPropertyValue<string>(@"AnnotationString", ref fAnnotationString, value); }
        }
        #endregion
        /// <summary>
        /// Session-only constructor, as in ValidationConfiguration.
        /// </summary>
        public ValidationResults(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
