using System.Linq;
using DevExpress.Xpo;
using System.Drawing.Design;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// This persistent object links a template with an application.  Certain vendors publish
    /// templates for their products based on the application type.
    /// 
    /// Publishers are supposed to attach metadata to their packages with category information.
    /// 
    /// This object stores that metadata and is rewritten to the ConfigMgr PkgLib table when a package is published.
    /// 
    /// While none of the published code sweet create this object, you will find reference to it the SCCM code
    /// for historical purposes in case the concept created to handle categorization again in the future.
    /// </summary>
    [DeferredDeletion(false)]
    public class ASApplicationTemplates : XPObject
    {
        #region Private Fields & Constructors
        private ASCMApplication fApplicationID;
        private int fTemplateID;

        #region Constructors
        public ASApplicationTemplates(Session session)
            : base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the class is persisted using this constructor meaningfully.
        }

        public ASApplicationTemplates()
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
        [Association(@"ASApplicationTemplatesReferencesASCMApplication")]
        public ASCMApplication ApplicationID
        {
            get { return fApplicationID; }
            set { SetPropertyValue<ASCMApplication>("ApplicationID", ref fApplicationID, value); }
        }

        /// <summary>
        /// A plain int id with no association, so it is not checked.
        /// </summary>
        public int TemplateID
        {
            get { return fTemplateID; }
            set { SetPropertyValue<int>("TemplateID", ref fTemplateID, value); }
        }

        #endregion
    }
}
