/*
 * Runs the ASGetOSSnapshotValidTests stored procedure for one package row and returns its raw
 * SelectedData. The sealed class is a plain serializable pair of a package row id and a test id.
 */
using System;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace AdminStudio.SCCM.Model
{
    [Serializable, NonPersistent]
    public sealed class ASOSSnapshotValidTests
    {
        public int PkgRowID { get; set; }
        public int TestID { get; set; }
    }

    public static class ASGetOSSnapshotValidTests
    {
        public static SelectedData ExecASGetOSSnapshotValidTests(Session session,int pkgRowID )
        {
            // The package row id is the only procedure argument. Rows come back unmapped, so
            // callers read columns from the result sets themselves.
            return session.ExecuteSproc("ASGetOSSnapshotValidTests", new OperandValue(pkgRowID));
        }
    }
}
