using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Xml.Serialization;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using Newtonsoft.Json;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class csVpDirectory : XPLiteObject
    {
        int fRowID;
		/// <summary>
		/// Key(true) makes the database generate RowID on insert, so a new object keeps 0 until it
		/// is saved.
		/// </summary>
		[Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }
        string fShortName;
		/// <summary>
		/// Size(50) sets the length of the mapped column when XPO creates or checks the schema.
		/// </summary>
		[Size(50)]
        public string ShortName
        {
            get { return fShortName; }
            set { SetPropertyValue("ShortName", ref fShortName, value); }
        }

        string fTargetPath;
		[Size(1024)]
        public string TargetPath
        {
            get { return fTargetPath; }
            set { SetPropertyValue("TargetPath", ref fTargetPath, value); }
        }

        long fAttributes;
        public long Attributes
        {
            get { return fAttributes; }
            set { SetPropertyValue("Attributes", ref fAttributes, value); }
        }

        public csVpDirectory(Session session) : base(session) { }
        /// <summary>
        /// Without a session argument the object joins Session.DefaultSession, so it is saved
        /// through that shared session rather than through a caller's unit of work.
        /// </summary>
        public csVpDirectory() : base(Session.DefaultSession) { }
        /// <summary>
        /// XPO calls AfterConstruction only for objects created in code, not for objects loaded
        /// from the database. Here it adds nothing to the base behaviour.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }

    public class csVpFile : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }

        string fShortName;
        /// <summary>
        /// ShortName maps to only 15 characters here, against 50 in the directory table.
        /// </summary>
        [Size(15)]
        public string ShortName
        {
            get { return fShortName; }
            set { SetPropertyValue("ShortName", ref fShortName, value); }
        }

        string fTargetPath;
        [Size(1024)]
        public string TargetPath
        {
            get { return fTargetPath; }
            set { SetPropertyValue("TargetPath", ref fTargetPath, value); }
        }
        string fFileVersion;
        [Size(255)]
        public string FileVersion
        {
            get { return fFileVersion; }
            set { SetPropertyValue("FileVersion", ref fFileVersion, value); }
        }

        int fFileSize;
        public int FileSize
        {
            get { return fFileSize; }
            set { SetPropertyValue("FileSize", ref fFileSize, value); }
        }

        long fAttributes;
        public long Attributes
        {
            get { return fAttributes; }
            set { SetPropertyValue("Attributes", ref fAttributes, value); }
        }

        public csVpFile(Session session) : base(session) { }
        public csVpFile() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

    
    }

    public class csVpIcon : XPLiteObject
    {
        int fRowID;
        [Key(true)]
        public int RowID
        {
            get { return fRowID; }
            set { SetPropertyValue("RowID", ref fRowID, value); }
        }

        /// <summary>
        /// PkgRowID_ is a plain integer column, not an XPO reference, so no association is set up
        /// for it.
        /// </summary>
        int fPkgRowID_;
        public int PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }

        string fFileName;
        [Size(1024)]
        public string FileName
        {
            get { return fFileName; }
            set { SetPropertyValue("FileName", ref fFileName, value); }
        }

        Byte[] fIconData;
        /// <summary>
        /// An unlimited size maps the icon bytes to the provider's large binary type instead of a
        /// fixed-length column.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public Byte[] IconData
        {
            get { return fIconData; }
            set { SetPropertyValue("IconData", ref fIconData, value); }
        }

        bool fIsDefault;
        public bool IsDefault
        {
            get { return fIsDefault; }
            set { SetPropertyValue("IsDefault", ref fIsDefault, value); }
        }

        public csVpIcon(Session session) : base(session) { }
        public csVpIcon() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
    #region Mobile Testing Data Model

    /// <summary>
    /// This class has no XPO base class, so a session never saves its values.
    /// </summary>
    public class WMIInstance
    {
        public string Product { get; set; }
        public bool IsSelected { get; set; }
        public int MinCPU { get; set; }
        public long MinDiskFree { get; set; }
        public long MinDiskSize { get; set; }
        public long MinRAM { get; set; }
    }

    public class SCCMServerCredentials
    {
        public string Server { get; set; }
        public string SiteCode { get; set; }
        public string UserName { get; set; }
    }

    #endregion
}
