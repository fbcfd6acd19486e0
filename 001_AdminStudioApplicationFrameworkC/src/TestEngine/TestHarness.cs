using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.Logger;
using AdminStudio.Utilities.TestCenter;

namespace AdminStudio.ApplicationFramework.TestEngine
{
    /// <summary>
    /// Runs the tests a package asks for (ITestable.TestsToRun) and applies their fixes for one
    /// transaction. The evaluators that judge a package against a test type (the Windows Installer
    /// ICE/ACE validation, the rule-set, conflict and browser engines) are native components that are
    /// not on this machine, so a request that names tests fails with the test types it could not run;
    /// nothing is counted or reported as run. A request naming no tests gives empty results.
    /// </summary>
    public class TestHarness
    {
        private readonly ITestable _testable;
        private readonly Guid _transactionId;
        private readonly CancellationTokenSource _cancelSource;

        public TestHarness(ITestable testable, Guid transactionId, CancellationTokenSource cancelSource, UserOptionsBase options)
            : this(transactionId, cancelSource)
        {
            _testable = testable;
        }

        public TestHarness(Guid transactionId, CancellationTokenSource cancelSource)
        {
            _transactionId = transactionId;
            _cancelSource = cancelSource;
        }

        public TestCenterResults RunTests(List<ITestable> packages)
        {
            return Evaluate(packages, "tests");
        }

        public TestCenterResults RunFixes()
        {
            return Evaluate(new List<ITestable> { _testable }, "fixes");
        }

        /// <summary>testIdInternals: the internal ids of the tests whose fixes are wanted, joined by ';'.</summary>
        public TestCenterResults RunSelectiveFixes(string testIdInternals)
        {
            var wanted = new HashSet<string>((testIdInternals ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return Evaluate(new List<ITestable> { _testable }, "fixes", test => wanted.Contains(test.TestIdInternal));
        }

        /// <summary>
        /// Extended information about a test comes from the engine that evaluates it; with no engine
        /// here there is none, and the caller falls back to the test's catalog details.
        /// </summary>
        public bool GetPluginInformation(string testId)
        {
            Logging.logger.DebugFormat("TestHarness {0}: no test engine holds information for test {1}", _transactionId, testId);
            return false;
        }

        private TestCenterResults Evaluate(List<ITestable> packages, string what, Func<AdminStudio.TestCenter.IASTest, bool> selected = null)
        {
            _cancelSource.Token.ThrowIfCancellationRequested();
            var requested = packages.Where(p => p != null)
                .SelectMany(p => p.TestsToRun)
                .Where(group => group.Value != null && group.Value.Any(test => selected == null || selected(test)))
                .Select(group => group.Key)
                .Distinct()
                .ToList();
            if (requested.Any())
                throw new NotSupportedException(string.Format("No evaluator for the test types {0} is available on this machine; the {1} were not run.", string.Join(", ", requested), what));
            return new TestCenterResults();
        }
    }
}
