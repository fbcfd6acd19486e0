/*
 * Gathers what one test run produced for each TestType. AddResult and AddFixResult append
 * ResultObject and FixResultObject entries to lists keyed by type, creating a list the first time
 * a type is seen. AddTotalRans and UpdateTotalFixedCount both keep per-type RunStats in
 * DictTotalRans, and either one may create a type's entry first. CleanInternals empties the
 * results and the stats but leaves the fixes, FixTransformName, VirtBlockers and VDAResult as they
 * are.
 */
using System.Collections.Generic;

namespace AdminStudio.Utilities.TestCenter
{
    #region Structs
    public sealed class ResultObject
    {
        public string TestIdInternal;    //Internal Id without '%'
        public string Message;
        public int TestId;
        public Severity sev;
        public int IsFixable;
        public bool ConflictTest;
    }
    #endregion

    public sealed class TestCenterResults
    {
        #region Members
        public Dictionary<TestType, List<ResultObject>> DictResults = new Dictionary<TestType, List<ResultObject>>();
        public Dictionary<TestType, RunStats> DictTotalRans = new Dictionary<TestType, RunStats>();
        public Dictionary<TestType, List<FixResultObject>> DictFixes = new Dictionary<TestType, List<FixResultObject>>();
        public string FixTransformName = string.Empty;
        public List<long> VirtBlockers = new List<long>();
        public VDAResults VDAResult;
        #endregion

        public void CleanInternals()
        {
            if (DictResults != null)
            {
                DictResults.Clear();
            }
            if (DictTotalRans != null)
            {
                DictTotalRans.Clear();
            }
        }

        /// <summary>
        /// Creates the list for a type the first time that type is added. Later results are
        /// appended in call order, and duplicates are kept.
        /// </summary>
        public void AddResult(TestType TestType, ResultObject result)
        {
            if (!DictResults.ContainsKey(TestType))
            {
                DictResults.Add(TestType, new List<ResultObject>());
            }
            DictResults[TestType].Add(result);
        }

        public void AddFixResult(TestType TestType, FixResultObject fix)
        {
            if (!DictFixes.ContainsKey(TestType))
            {
                DictFixes.Add(TestType, new List<FixResultObject>());
            }
            DictFixes[TestType].Add(fix);
        }

        /// <summary>
        /// Each call adds one to TotalRan and appends the id, even when the id is already listed.
        /// For example, two calls for one type with ids "A" and "B" give TotalRan 2 and
        /// TestsExecuted [A, B]. IsConflictTest is overwritten on each call, so it holds the last
        /// caller's value.
        /// </summary>
        public void AddTotalRans(TestType TestType, string TestInternalId, bool isConflictTest = false)
        {
            if (!DictTotalRans.ContainsKey(TestType))
            {
                RunStats stats = new RunStats();
                stats.TotalRan = 1;
                stats.IsConflictTest = isConflictTest;
                stats.TestsExecuted.Add(TestInternalId);
                DictTotalRans.Add(TestType, stats);
                
            }
            else
            {
                RunStats stats = DictTotalRans[TestType];
                ++stats.TotalRan;
                stats.IsConflictTest = isConflictTest;
                stats.TestsExecuted.Add(TestInternalId);
            }
        }

        /// <summary>
        /// Calls with ttUnknown are ignored. If the type has no stats yet, a zeroed RunStats is
        /// created, so a type that only has fixes keeps TotalRan at 0. For example, IncrementBy 3
        /// with Warning adds 3 to TotalFixed and 3 to TotalWarningsFixed. Any severity other than
        /// Error or Warning adds only to TotalFixed.
        /// </summary>
        public void UpdateTotalFixedCount(TestType TestType, int IncrementBy, Severity severity)
        {
            if (TestType == AdminStudio.Utilities.TestType.ttUnknown)
                return;

            Logger.Logging.logger.Debug("Adding TotalFixes for TestType:" + TestType.ToString());

            if (!DictTotalRans.ContainsKey(TestType))
                DictTotalRans.Add(TestType, new RunStats());

            RunStats statistics = DictTotalRans[TestType];

            statistics.TotalFixed += IncrementBy;

            if (severity == Severity.Error)
            {
                statistics.TotalErrorsFixed += IncrementBy; 
            }
            else if (severity == Severity.Warning)
            {
                statistics.TotalWarningsFixed += IncrementBy;
            }
        }
    }

    #region Structs
    /// <summary>
    /// Holds one type's counters, which start at zero, and the list of internal test ids executed
    /// for it.
    /// </summary>
    public sealed class RunStats
    {
        public int TotalRan;
        public int TotalErrors;
        public int TotalWarnings;

        public int TotalFixed;
        public int TotalErrorsFixed;
        public int TotalWarningsFixed;
        public bool IsConflictTest;
        public List<string> TestsExecuted = new List<string>();
    }

    public sealed class VDAResults
    {
        public bool HasShellExtensions;

        public bool ProvidesDcomServices;

        public bool InstallsWindowServices;

        public bool UsesWindowsServices;

        public bool InstallsDeviceDrivers;
    }

    public sealed class FixResultObject
    {
        public string Message;
        public int TestId;
        public Severity sev;
        public FixType fixType;
    }
    #endregion
}
