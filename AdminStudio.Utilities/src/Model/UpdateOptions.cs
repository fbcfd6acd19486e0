namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds information that are common to the Update options.
    /// </summary>
    public class UpdateOptions
    {
        /// <summary>
        /// Interval in days; a long with no lower bound set here.
        /// </summary>
        public long ScheduledIntervalDays { get; set; }
        public bool HasModificationPermissions { get; set; }
    }
}
