/*
 * Runs the stored procedure sp_GetPackageTestSummary with the package id as its only argument and
 * maps the returned rows to ASPackageTestSummary objects.
 */
using System.Collections.Generic;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public static class ASPackageTestSummaryHelper
    {
        public static IEnumerable<ASPackageTestSummary> ExecASGetPackageTestSummary(Session session, int PackageId)
        {
            return session.GetObjectsFromSproc<ASPackageTestSummary>("sp_GetPackageTestSummary", new OperandValue(PackageId));
        }
    }
}
