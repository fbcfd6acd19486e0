/*
 * An XPO base class, hidden from designers and not mapped itself. XPClassGenerator uses it as the
 * base for classes it builds at runtime.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace AdminStudio.SCCM.Model
{
    [NonPersistentAttribute, MemberDesignTimeVisibility(false)]
    public class BasePersistentClass : XPLiteObject
    {
        public BasePersistentClass(Session session): base(session)
        {

        }
        public BasePersistentClass(Session session, XPClassInfo classInfo) : base(session, classInfo)
        {
        }
    }
}
