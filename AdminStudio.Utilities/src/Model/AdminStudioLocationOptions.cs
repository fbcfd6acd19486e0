/*
 * Holds three location settings as strings: a shared location, a task help page location and a web
 * console URL. They have no validation and stay null until set.
 */
namespace AdminStudio.Utilities.Model
{
    public class AdminStudioLocationOptions
    {
        private string asSharedLocation;
        private string taskHelpPageLocation;
        private string confManagerWebConsoleURL;

        public string ASSharedLocation { get => asSharedLocation; set => asSharedLocation = value; }
        public string TaskHelpPageLocation { get => taskHelpPageLocation; set => taskHelpPageLocation = value; }
        public string ConfManagerWebConsoleURL { get => confManagerWebConsoleURL; set => confManagerWebConsoleURL = value; }
    }
}
