using System.Collections.Generic;

using AdminStudio.Platform.Notifications;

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
        /// Checks the source package against the packages whose RowIDs are joined with '|'.
        /// The rules engine that evaluates conflict rules (the ConflictSolver program) is not part
        /// of this tree, so the run is reported as not performed and the result is false.
        /// </summary>
        /// <param name="connectionString">Catalog connection string with its provider prefix.</param>
        public bool CheckForConflictRulesWithMessages(string connectionString, int sourcePackageId, string targetPackageIds, List<string> rules)
        {
            OnConflictBegin?.Invoke(string.Format("Conflict analysis of package {0} against [{1}]", sourcePackageId, targetPackageIds));

            bool cancel = false;
            OnConflictMsg?.Invoke("Conflict analysis was not run: the conflict rules engine (ConflictSolver) is not available.", 0, ref cancel);

            OnConflictDone?.Invoke("Conflict analysis ended without results.");
            return false;
        }
    }
}
