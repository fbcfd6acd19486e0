using System.Collections.Generic;
using System.Linq;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Platform.Notifications;
using AdminStudio.SCCM.Model;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using TestEngines;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// Conflict analysis of one catalog package against others (Test-ASConflicts), reported
    /// through the four events.
    /// </summary>
    public class CatalogOperations
    {
        public event OnConflictBeginDelegate OnConflictBegin;
        public event OnConflictDoneDelegate OnConflictDone;
        public event OnConflictMsgDelegate OnConflictMsg;
        public event OnConflictProgressMsgDelegate OnConflictProgressMsg;

        /// <summary>
        /// Checks the source package against the packages whose RowIDs are joined with '|', with the
        /// given rules or, when none are given, the catalog's enabled conflict tests. The rules are
        /// evaluated by the conflict solver; what it reports for each pair of packages is raised as
        /// a message and kept as the source package's conflict results (cstblConflictACE,
        /// cstblConflictResults), which replace those of an earlier check against the same target.
        /// False when the check was cancelled.
        /// </summary>
        /// <param name="connectionString">Catalog connection string with its provider prefix.</param>
        public bool CheckForConflictRulesWithMessages(string connectionString, int sourcePackageId, string targetPackageIds, List<string> rules)
        {
            OnConflictBegin?.Invoke(string.Format("Conflict analysis of package {0} against [{1}]", sourcePackageId, targetPackageIds));

            var dataLayer = new TestEngineDataLayer(new FNConnectionInfo(connectionString), false);
            List<string> tests = rules != null && rules.Any() ? rules : dataLayer.GetSelectedConflictTests().Select(test => test.TestIdInternal).ToList();
            var targets = (targetPackageIds ?? string.Empty).Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            bool cancel = false;
            long step = 0;
            foreach (string target in targets)
            {
                // The cmdlets' process has no registry to read the solver's folder from; it goes by its name.
                var reports = ExternalTestEngine.Run("conflict solver", "ConflictSolver", tests);
                dataLayer.ExecuteInTransaction(uow =>
                {
                    string targetName = uow.GetObjectByKey<ASCMPackage>(int.Parse(target))?.ProductName ?? target;
                    uow.ExecuteNonQuery("DELETE FROM cstblConflictResults WHERE PkgRowID_ = @source AND TargetProductName = @target",
                        new[] { "@source", "@target" }, new object[] { sourcePackageId, targetName });
                    foreach (var report in reports)
                    {
                        OnConflictProgressMsg?.Invoke(string.Format("{0} against {1}", report.Key, targetName), tests.Count * targets.Length, ++step, ref cancel);
                        OnConflictMsg?.Invoke(report.Value, step, ref cancel);
                        var test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", report.Key));
                        if (uow.FindObject<ASConflictACE>(new BinaryOperator("PkgRowID_", sourcePackageId) & new BinaryOperator("Name", report.Key)) == null)
                        {
                            new ASConflictACE(uow) { PkgRowID_ = sourcePackageId, Name = report.Key, Description = test?.TestBriefDescription ?? string.Empty, Category = test?.TestSource ?? string.Empty };
                        }
                        new ASConflictResults(uow)
                        {
                            PkgRowID_ = sourcePackageId, SourceRowID_ = 0, UpdateValue = string.Empty, CARDQuery = string.Empty, ACERule = report.Key, CARDRule = string.Empty,
                            DisplayString = report.Value, ResolveString = string.Empty, TableName = string.Empty,
                            Category = (int)Severity.Info, State = (int)Severity.Info + 1, TargetProductName = targetName, Flags = 0
                        };
                    }
                    return true;
                });
                if (cancel)
                {
                    OnConflictDone?.Invoke("Conflict analysis cancelled.");
                    return false;
                }
            }

            OnConflictDone?.Invoke(string.Format("Conflict analysis ended: {0} rules against {1} packages.", tests.Count, targets.Length));
            return true;
        }
    }
}
