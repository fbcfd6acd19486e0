/*
 * Defines fix kinds, last fix states, test message kinds and browser test sources.
 */
using System;

namespace AdminStudio.Utilities.TestCenter
{
    /// <summary>
    /// The Flags attribute makes the values combinable: ftBasic | ftAdvanced is 3.
    /// </summary>
    [Flags]
    public enum FixType
    {
        ftNone = 0x00,
        ftBasic = 0x01,
        ftAdvanced = 0x02
    }

    public enum LastFixState : int
    {
        lfsUnknown = 0,
        lfsNone = 1,
        lfsFull = 2,
        lfsAdhoc = 3
    }

    public enum TestMessageTypeEnum : int
    {
        /// <summary>
        /// Only Info has an explicit value, so RunStarted is 1 and Unknown is 13.
        /// </summary>
        Info = 0,
        RunStarted,
        RunFinished,
        CheckStarted,
        CheckFinished,
        FixStarted,
        FixFinished,
        Cancelled,
        Error,
        Warning,
        Reserved,
        Stats,
        Complete,
        Unknown
    }

    public enum BrowserTestSourceType
    {
        BrowserUrl,
        BrowserIeWatcher,
        BrowserLocalFolder,
        Unknown
    }
    
}
