using System.Linq;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// This persistent object links an Application Category with an application.  Certain vendors publish
    /// categories for Citrix, Microsoft, or stand alone App-V applications.  Publishers are supposed to
    /// attach metadata to their packages with category information.
    /// 
    /// This object stores that metadata and is rewritten to the ConfigMgr PkgLib table when a package is published.
    /// 
    /// While none of the published code sweet create this object, you will find reference to it the SCCM code
    /// for historical purposes in case the concept created to handle categorization again in the future.
    /// </summary>
    [DeferredDeletion(false)]
    public class ASApplicationCategories : XPObject
    {
        #region Private Fields & Constructors
        private ASCMApplication fApplicationID;
        private int fCategoryID;

        #region Constructors
        public ASApplicationCategories(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASApplicationCategories()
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
        /// The association name must match the collection declared on ASCMApplication.
        /// </summary>
        [Association(@"ASApplicationCategoriesReferencesASCMApplication")]
        public ASCMApplication ApplicationID
        {
            get { return fApplicationID; }
            set { SetPropertyValue<ASCMApplication>("ApplicationID", ref fApplicationID, value); }
        }

        /// <summary>
        /// A bare id that references no persistent category type, so no integrity check applies.
        /// </summary>
        public int CategoryID
        {
            get { return fCategoryID; }
            set { SetPropertyValue<int>("CategoryID", ref fCategoryID, value); }
        }

        #endregion
    }
}
