/*
 * Event payload for one test: its name, message, severity, identifiers, set and category, plus a
 * total test count and a timestamp. Every property is settable.
 */
namespace AdminStudio.Utilities.Events
{
    using System;

    public class TestCenterEventArgs : EventArgs
    {
        public string TestName { get; set; }
        public string TestMessage { get; set; }
        public eTestSeverity TestSeverity { get; set; }

        public string TestID { get; set; }
        public string TestSet { get; set; }
        public string TestCategory { get; set; }
        public int TotalTests { get; set; }

        /// <summary>
        /// Kept as a string, so its format is whatever the sender writes.
        /// </summary>
        public string TimeStamp { get; set; }
    }
}
