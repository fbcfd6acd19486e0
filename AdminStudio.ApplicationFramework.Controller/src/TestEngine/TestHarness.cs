using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.Logger;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.TestCenter;
using PluginInfo;
using TestEngines;

namespace AdminStudio.ApplicationFramework.TestEngine
{
    /// <summary>
    /// Runs the tests a package asks for (ITestable.TestsToRun) and applies the fixes of its failures
    /// (ITestable.TestsToFix) for one transaction. The tree runs its own tests: the catalog's
    /// stored-procedure checks (TestPackage.ExecuteSpTest) and the custom tests, which combine the
    /// outcomes of their sub-rules. Every other test goes to the engine that evaluates its kind:
    /// Windows Installer validation (ICEs), the conflict solver, the browser tests and the operating
    /// system rules. An engine's report is kept as the test's result with Info severity, and the test
    /// does not count as run.
    /// </summary>
    public class TestHarness
    {
        private readonly ITestable _testable;
        private readonly Guid _transactionId;
        private readonly CancellationTokenSource _cancelSource;
        private readonly UserOptionsBase _options;
        private readonly Reporter _reporter;

        public TestHarness(ITestable testable, Guid transactionId, CancellationTokenSource cancelSource, UserOptionsBase options)
            : this(transactionId, cancelSource)
        {
            _testable = testable;
            _options = options;
        }

        public TestHarness(Guid transactionId, CancellationTokenSource cancelSource)
        {
            _transactionId = transactionId;
            _cancelSource = cancelSource;
            _reporter = new Reporter(transactionId);
        }

        public TestCenterResults RunTests(List<ITestable> packages)
        {
            var results = new TestCenterResults();
            foreach (TestPackage package in packages.Concat(new[] { _testable }).OfType<TestPackage>().Distinct())
            {
                JoinEngineTests(package);
            }

            foreach (TestPackage package in packages.OfType<TestPackage>())
            {
                // Tests of types whose results can't have changed are skipped when runs are optimized;
                // the desktop assessment (ttVDA) is the test task's own.
                foreach (var group in package.TestsToRun.Where(g => g.Key != TestType.ttVDA && g.Value.Any()
                    && !(_options != null && _options.OptimizeTestRuns && !package.NeedsTesting(g.Key))
                    && (!g.Key.IsBrowserTest() || package.CanBeWebTested())).ToList())
                {
                    _cancelSource.Token.ThrowIfCancellationRequested();
                    var forEngine = new List<IASTest>();
                    foreach (IASTest test in group.Value)
                    {
                        var outcome = Check(package, test);
                        if (outcome == null)
                        {
                            forEngine.Add(test);
                            continue;
                        }

                        results.AddTotalRans(group.Key, test.TestIdInternal, group.Key.IsAceConflictType());
                        foreach (string issue in outcome.Value.Value)
                        {
                            Severity severity = outcome.Value.Key == TestMessageTypeEnum.Error ? Severity.Error
                                : outcome.Value.Key == TestMessageTypeEnum.Warning ? Severity.Warning : Severity.Info;
                            results.AddResult(group.Key, Result(test, issue, severity));
                            results.DictTotalRans[group.Key].TotalErrors += severity == Severity.Error ? 1 : 0;
                            results.DictTotalRans[group.Key].TotalWarnings += severity == Severity.Warning ? 1 : 0;
                        }
                    }

                    if (forEngine.Any())
                    {
                        foreach (var report in Engine(package, group.Key, forEngine.Select(t => t.TestIdInternal)))
                        {
                            results.AddResult(group.Key, Result(forEngine.First(t => t.TestIdInternal == report.Key), report.Value, Severity.Info));
                            _reporter.ReportMessage(report.Value, TransactionMessageType.Info);
                        }
                    }
                }
            }

            return results;
        }

        public TestCenterResults RunFixes()
        {
            return Fix(_testable.TestsToFix.SelectMany(group => group.Value));
        }

        /// <summary>testIdInternals: the internal ids of the tests whose fixes are wanted, joined by ';'.</summary>
        public TestCenterResults RunSelectiveFixes(string testIdInternals)
        {
            var wanted = new HashSet<string>((testIdInternals ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return Fix(_testable.TestsToFix.SelectMany(group => group.Value).Where(test => wanted.Contains(test.TestIdInternal)));
        }

        /// <summary>
        /// Extended information about a test comes from the engine that evaluates it; the tree's own
        /// tests have none, and with no engine here neither have the others, so the caller falls back
        /// to the test's catalog details.
        /// </summary>
        public bool GetPluginInformation(string testId)
        {
            Logging.logger.DebugFormat("TestHarness {0}: no test engine holds information for test {1}", _transactionId, testId);
            return false;
        }

        /// <summary>
        /// The fixes of application and browser compatibility failures are made by the engine that
        /// found them; each is reported as that engine gives it back. No fix is applied here, so the
        /// results hold no fix and no fix transform is made (FixTransformName stays empty).
        /// </summary>
        private TestCenterResults Fix(IEnumerable<IASTest> tests)
        {
            _cancelSource.Token.ThrowIfCancellationRequested();
            var package = _testable as TestPackage;
            foreach (var group in tests.GroupBy(test => test.TestType))
            {
                foreach (string report in Engine(package, group.Key, group.Select(test => test.TestIdInternal)).Values)
                {
                    _reporter.ReportMessage("Fix of " + report, TransactionMessageType.Warning);
                }
            }

            return new TestCenterResults();
        }

        /// <summary>
        /// The ICEs and the conflict checks are not among the package's test lists: the enabled ones
        /// join them here (and the lists of the package the results are saved for), so that saving
        /// the results clears those of an earlier run as well.
        /// </summary>
        private static void JoinEngineTests(TestPackage package)
        {
            var dataLayer = new TestEngineDataLayer(new FNConnectionInfo(package.ConnectionString), true);
            var ids = new List<string>();
            if (package.CanBeICETested())
                ids.AddRange(dataLayer.GetICEsConfiguredToRun());
            if (package.CanBeConflictTested())
                ids.AddRange(dataLayer.GetSelectedConflictTests().Select(test => test.TestIdInternal));

            foreach (IASTest test in ids.Select(dataLayer.GetASTestByTestIdInternal).Where(test => test != null))
            {
                List<IASTest> list;
                if (!package.TestsToRun.TryGetValue(test.TestType, out list))
                    package.TestsToRun.Add(test.TestType, list = new List<IASTest>());
                if (!list.Any(known => known.TestIdInternal == test.TestIdInternal))
                    list.Add(test);
            }
        }

        /// <summary>
        /// What the tree's own check of the test finds (no issue: passed), or null when the test is
        /// an engine's. A custom test's sub-rules are checked in order and their outcomes joined by
        /// each sub-rule's operator; it is an engine's when one of them is.
        /// </summary>
        private static KeyValuePair<TestMessageTypeEnum, List<string>>? Check(TestPackage package, IASTest test)
        {
            CustomTest custom = package.LoadCustomTest(test.TestIdInternal);
            if (custom == null)
            {
                var found = package.ExecuteSpTest(test.TestIdInternal, test.TestType);
                return found.Value == null ? (KeyValuePair<TestMessageTypeEnum, List<string>>?)null : found;
            }

            custom.Issues = new Dictionary<string, List<string>>();
            bool? failed = null;
            var severity = TestMessageTypeEnum.Warning;
            foreach (var rule in custom.SubRules)
            {
                var outcome = Check(package, rule.Item1);
                if (outcome == null)
                    return null;

                bool ruleFailed = outcome.Value.Value.Any();
                if (ruleFailed)
                {
                    custom.Issues[rule.Item1.TestIdInternal] = outcome.Value.Value;
                    severity = outcome.Value.Key == TestMessageTypeEnum.Error ? TestMessageTypeEnum.Error : severity;
                }
                failed = failed == null ? ruleFailed : rule.Item2 == Operator.OR ? failed.Value || ruleFailed : failed.Value && ruleFailed;
            }

            return new KeyValuePair<TestMessageTypeEnum, List<string>>(severity,
                failed == true ? custom.Issues.SelectMany(issues => issues.Value).ToList() : new List<string>());
        }

        /// <summary>Hands the tests to the engine of their type, found where the code keeps it.</summary>
        private static Dictionary<string, string> Engine(TestPackage package, TestType type, IEnumerable<string> testIds)
        {
            if (type.IsIceType())
                return ExternalTestEngine.Run("Windows Installer validation", new GeneralUtilities(package?.ConnectionString ?? string.Empty).GetMsiValidatationFile(), testIds);
            if (type.IsAceConflictType() || type.IsAceType())
                return ExternalTestEngine.Run("conflict solver", RegistryHelper.GetConflictSolverLocation(), testIds);
            if (type.IsBrowserTest())
                return ExternalTestEngine.Run("browser tests", package?.StartPage, testIds);
            if (type.IsAppCompatType())
                return ExternalTestEngine.Run("operating system compatibility rules", Path.Combine(RegistryHelper.GetProductLocation(), "Common", "ASCheckPlugins"), testIds);
            return ExternalTestEngine.Run(type.GetTestDescriptionAttributeValue() + " tests", type.ToString(), testIds);
        }

        private static ResultObject Result(IASTest test, string message, Severity severity)
        {
            return new ResultObject
            {
                TestIdInternal = test.TestIdInternal,
                TestId = test.Oid,
                Message = message,
                sev = severity,
                IsFixable = severity == Severity.Info ? 0 : (int)test.AvailableFixes,
                ConflictTest = test.TestType.IsAceConflictType()
            };
        }
    }
}
