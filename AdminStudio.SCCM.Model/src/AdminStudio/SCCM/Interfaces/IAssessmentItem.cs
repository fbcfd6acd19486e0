/*
 * Gives an item one settable TestStates result for each of eight assessment kinds, and defines the
 * TestStates scale those results use.
 */
namespace AdminStudio.SCCM.Interfaces
{
    public interface IAssessmentItem
    {
        TestStates QualityAssessmentLevel { get; set; }
        TestStates RiskAssessmentLevel { get; set; }
        TestStates ConflictAssessmentLevel { get; set; }
        TestStates AppCompatAssessmentLevel { get; set; }
        TestStates BrowserCompatAssessmentLevel { get; set; }
        TestStates VirtualizationAssessmentLevel { get; set; }
        TestStates RemoteAppAssessmentLevel { get; set; }
        TestStates MSIXConversionCompatAssessmentLevel { get; set; }
    }

    /// <summary>
    /// NotApplicable is 0, so default(TestStates) and any unset field read as NotApplicable, not as
    /// NotRun (8).
    /// </summary>
    public enum TestStates
    {
        NotApplicable = 0,
        Valid = 1,
        WarningSuppressed = 2,
        ErrorSuppressed = 3,
        Warning = 4,
        WarningWithFixes = 5,
        Error = 6,
        ErrorWithFixes = 7,
        NotRun = 8,
    }
}
