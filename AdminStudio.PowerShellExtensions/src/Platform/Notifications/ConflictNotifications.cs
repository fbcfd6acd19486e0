namespace AdminStudio.Platform.Notifications
{
    /// <summary>Raised when a conflict analysis starts; the text names what is checked.</summary>
    public delegate void OnConflictBeginDelegate(string message);

    /// <summary>Raised when a conflict analysis ends.</summary>
    public delegate void OnConflictDoneDelegate(string message);

    /// <summary>Raised at the end of each rule; setting cancel stops the analysis.</summary>
    public delegate void OnConflictMsgDelegate(string message, long step, ref bool cancel);

    /// <summary>Raised for each step of a rule, out of range steps; setting cancel stops the analysis.</summary>
    public delegate void OnConflictProgressMsgDelegate(string message, long range, long step, ref bool cancel);
}
