using System.Linq;
using DevExpress.Xpo;
using AdminStudio.Utilities;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.TestCenter
{
    /// <summary>
    /// This object is a simple group to contain Categories.  It is a loosly defined grouping mechanism
    /// that exists for a seperation of concerns mechanism.  It was added in 9.0 to help with the fact
    /// that users want to run different categories of tests based on what resolution process they are
    /// performing.
    /// 
    /// This object has no other function except to contain categories.
    /// </summary>
    public class ASTestSet : XPObject
    {
        #region Private Fields and Constructors
        /// <summary>
        /// These names identify test sets by their stored Name. Renaming a constant breaks the
        /// match with rows already in the database.
        /// </summary>
        public const string STR_OSCompatibility = "Operating System Compatibility";
        public const string STR_BrowserCompatibility = "Browser Compatibility";
        public const string STR_ApplicationCompatibility = "Application Conflicts";
        public const string STR_RemoteApplicationPublishingCompatibility = "Remote Application Publishing Compatibility";

        private string fName;

        #region Constructors
        public ASTestSet(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASTestSet()
            : base(DevExpress.Xpo.Session.DefaultSession)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.  
        }

        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// No size attribute, so the column takes XPO's default string length.
        /// </summary>
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>("Name", ref fName, value); }
        }

        /// <summary>
        /// Many side of ASTestCategoryReferencesASTestSet. Categories are loaded lazily from the
        /// session on first access.
        /// </summary>
        [Association(@"ASTestCategoryReferencesASTestSet", typeof(ASTestCategory))]
        public XPCollection<ASTestCategory> ASTestCategories
        {
            get { return GetCollection<ASTestCategory>("ASTestCategories"); }
        }
        #endregion
    }
}
