using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Java summary data of a package
    /// </summary>
    public class ASCMPackageJavaSummary : XPObject
    {
        /// <summary>
        /// Each summary row belongs to one package through this association.
        /// </summary>
        ASCMPackage fPkgRowID_;
        [Association("ASCMPackageJavaSummaryReferencesASCMPackage")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }

        /// <summary>
        /// For Summary Table Data.
        /// True if it installs Java.
        /// </summary>
        bool fInstallsJava;
        /// <summary>
        /// InstallsJava and RequiresJava are independent flags; the matching version strings are
        /// unlimited in size and stored as text exactly as given.
        /// </summary>
        public bool InstallsJava
        {
            get { return fInstallsJava; }
            set { SetPropertyValue("InstallsJava", ref fInstallsJava, value); }
        }

        /// <summary>
        /// For Summary Table Data.
        /// The versions of Java it installs.
        /// </summary>
        string fInstallerVersions;
        [Size(SizeAttribute.Unlimited)]
        public string InstallerVersions
        {
            get { return fInstallerVersions; }
            set { SetPropertyValue("InstallerVersions", ref fInstallerVersions, value); }
        }

        /// <summary>
        /// For Summary Table Data.
        /// True if Java is required.
        /// </summary>
        bool fRequiresJava;
        public bool RequiresJava
        {
            get { return fRequiresJava; }
            set { SetPropertyValue("RequiresJava", ref fRequiresJava, value); }
        }

        /// <summary>
        /// For Summary Table Data.
        /// The versions of Java required.
        /// </summary>
        string fVersionsRequired;
        [Size(SizeAttribute.Unlimited)]
        public string VersionsRequired
        {
            get { return fVersionsRequired; }
            set { SetPropertyValue("VersionsRequired", ref fVersionsRequired, value); }
        }

        /// <summary>
        /// For the JNLP  Table Data.
        /// The summary count of JNLPs.
        /// </summary>
        int fJNLPCount;
        /// <summary>
        /// The counts below are plain integers that start at zero, so a zero means either nothing
        /// was found or the summary was never filled in.
        /// </summary>
        public int JNLPCount
        {
            get { return fJNLPCount; }
            set { SetPropertyValue("JNLPCount", ref fJNLPCount, value); }
        }

        /// <summary>
        /// For the JAR Table Data.
        /// The summary count of JARs.
        /// </summary>
        int fJARCount;
        public int JARCount
        {
            get { return fJARCount; }
            set { SetPropertyValue("JARCount", ref fJARCount, value); }
        }

        /// <summary>
        /// For the HTML (htm/html) files.
        /// The summary count of HTMs.
        /// </summary>
        int fHTMCount;
        public int HTMCount
        {
            get { return fHTMCount; }
            set { SetPropertyValue("HTMCount", ref fHTMCount, value); }
        }

        /// <summary>
        /// For the Class Table Data.
        /// The summary count of Classes.
        /// </summary>
        int fClassCount;
        public int ClassCount
        {
            get { return fClassCount; }
            set { SetPropertyValue("ClassCount", ref fClassCount, value); }
        }

        /// <summary>
        /// For the matching HMTL Tags Table Data.
        /// The summary count of Applet tags.
        /// </summary>
        int fAppletTagCount;
        public int AppletTagCount
        {
            get { return fAppletTagCount; }
            set { SetPropertyValue("AppletTagCount", ref fAppletTagCount, value); }
        }

        /// <summary>
        /// For the matching HMTL Tags Table Data.
        /// The summary count of EMBED tags.
        /// </summary>
        int fEmbedTagCount;
        public int EmbedTagCount
        {
            get { return fEmbedTagCount; }
            set { SetPropertyValue("EmbedTagCount", ref fEmbedTagCount, value); }
        }

        /// <summary>
        /// For the matching HMTL Tags Table Data.
        /// The summary count of Object tags.
        /// </summary>
        int fObjectTagCount;
        public int ObjectTagCount
        {
            get { return fObjectTagCount; }
            set { SetPropertyValue("ObjectTagCount", ref fObjectTagCount, value); }
        }
        /// <summary>
        /// This parameterless constructor binds to Session.DefaultSession; pass an explicit session
        /// when working inside a unit of work.
        /// </summary>
        public ASCMPackageJavaSummary() : base(Session.DefaultSession) { }
        public ASCMPackageJavaSummary(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
