/*
 * A read-only view of one test result: its severity, the icon for that severity, and its message.
 */
namespace AdminStudio.Utilities.TestCenter
{
    public interface ITestResult
    {
        SeverityIcon SeverityIcon { get; }
        Severity Severity { get; }
        string Message { get; }
    }
}
