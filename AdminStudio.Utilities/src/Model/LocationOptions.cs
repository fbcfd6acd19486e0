namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds information that are common to Location options
    /// </summary>
    public class LocationOptions
    {
        /// <summary>
        /// Paths and URLs held as plain strings, without checking.
        /// </summary>
        public string AdminStudioSharedLocation { get; set; }
        public string TaskHelpPageLocation { get; set; }
        public string ConfigurationManagerWebConsoleURL { get; set; }
    }
}
