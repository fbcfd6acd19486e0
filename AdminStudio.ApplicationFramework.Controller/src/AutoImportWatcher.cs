namespace AdminStudio.ApplicationFramework.Controller
{
    using System.IO;

    /// <summary>
    /// Pairs a FileSystemWatcher with the application group and subscribed directory its files are
    /// queued against.
    /// </summary>
    public class AutoImportWatcher
    {
        /// <summary>
        /// Gets or sets the actual file system watcher
        /// </summary>
        public FileSystemWatcher FileWatcher { get; set; }
        /// <summary>
        /// Gets the target group name that this watcher is configured against
        /// </summary>
        public string TargetGroupName { get; protected set; }
        /// <summary>
        /// Gets or sets the target group id that this watcher is configured against
        /// </summary>
        public int TargetGroupID { get; set; }
        /// <summary>
        /// Gets or sets the subscriber directory id associated with this watcher.
        /// </summary>
        public int SubscriberDirectory { get; set; }

        public AutoImportWatcher() { }

        public AutoImportWatcher(FileSystemWatcher watcher, int groupID, string name, int subscriberDirectory)
        {
            FileWatcher = watcher;
            TargetGroupID = groupID;
            TargetGroupName = name;
            SubscriberDirectory = subscriberDirectory;
        }
    }
}
