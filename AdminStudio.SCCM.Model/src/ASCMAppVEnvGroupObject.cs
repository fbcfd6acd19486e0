/*
 * Places one catalog package in an App-V environment group, at the position given by DTOrder.
 * ASCMAppVEnv queries these entries by package to find the environments a deployment type belongs
 * to.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [DeferredDeletion(false)]
    public class ASCMAppVEnvGroupObject : XPObject
    {
        public ASCMAppVEnvGroupObject(Session session) : base(session) { }

        int dtOrder;
        public int DTOrder
        {
            get { return dtOrder; }
            set { SetPropertyValue("DTOrder", ref dtOrder, value); }
        }

        ASCMPackage package;
        /// <summary>
        /// A plain reference with no association, so a package has no back collection of entries,
        /// and lookups go through criteria on this property.
        /// </summary>
        public ASCMPackage Package
        {
            get { return package; }
            set { SetPropertyValue<ASCMPackage>("Package", ref package, value); }
        }

        ASCMAppVEnvGroup appvEnvGroup;
        [Association("AppvEnvGroup-GroupObjects")]
        public ASCMAppVEnvGroup AppvEnvGroup
        {
            get { return appvEnvGroup; }
            set { SetPropertyValue<ASCMAppVEnvGroup>("AppvEnvGroup", ref appvEnvGroup, value); }
        }

        [NonPersistent]
        public bool isDeleted;
        [NonPersistent]
        public bool isNewlyAdded;

        /// <summary>
        /// Display-only and not stored; it gives an empty string when no package is set.
        /// </summary>
        [NonPersistent]
        public string PackageName
        {
            get
            {
                if (package != null)
                {
                    return package.DisplayedProductName;
                }
                return "";
            }
        }
    }
}
