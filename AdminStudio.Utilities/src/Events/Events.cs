/*
 * Declares test severity levels, numbered from Info at 0 to Failure at 3, and the delegate shapes
 * used for test-run notifications.
 */
using System.ComponentModel;
using AdminStudio.Utilities.TestCenter;

namespace AdminStudio.Utilities.Events
{
    public enum eTestSeverity
    {
        [Description("Info")]
        Info,

        [Description("Warning")]
        Warning,

        [Description("Error")]
        Error,

        [Description("Failure")]
        Failure
    }

    /// <summary>
    /// The ref flag lets a handler pass a value back to whoever raises the event.
    /// </summary>
    public delegate void TestEvent(TestCenterEventArgs args, ref bool Cancel);
    public delegate void TestsStarted(string Message);
    public delegate void TestsFinished(string Message);
    public delegate void TestCancelled(string Message);
}
