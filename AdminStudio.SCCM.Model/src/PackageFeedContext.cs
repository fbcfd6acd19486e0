/*
 * Collects what a package feed deployment needs: the command line, the feed id, and detection data
 * built from the application's primary file. It then turns this into a Hashtable with fixed keys.
 * BuildPackageFeedContext must run first, and its result is passed to
 * GetPackageFeedDataAsHashtable.
 */
using System.Collections;

using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class PackageFeedContext
    {
        public string Commandline { get; set; } = string.Empty;

        public long PackageFeedId { get; set; }

        public PackageFeedDetectionMethodData DetectionMethodData { get; set; }

        public static PackageFeedContext BuildPackageFeedContext(PackageFeedApplicationData application, string commandLine)
        {
            // When application.IsNull() is true, no context is built and null is returned.
            if (!application.IsNull())
            {
                return new PackageFeedContext()
                {
                    Commandline = string.IsNullOrEmpty(commandLine) ? string.Empty : commandLine,
                    PackageFeedId = application.VpmId,
                    DetectionMethodData = PackageFeedDetectionMethodDataFactory.Create(application.PrimaryFile, application.PrimaryFileVersion, application.Platform)
                };
            }

            return null;
        }

        public static Hashtable GetPackageFeedDataAsHashtable(PackageFeedContext packageFeed)
        {
            var packageFeedData = new Hashtable();

            packageFeedData["PackageFeedCommandline"] = packageFeed.Commandline;

            packageFeedData["PackageFeedId"] = packageFeed.PackageFeedId;

            // The command line and id keys are always written. The four detection keys are written
            // only when detection data exists, so readers must treat them as optional.
            if (!packageFeed.DetectionMethodData.IsNull())
            {
                packageFeedData["PackageFeedFileName"] = packageFeed.DetectionMethodData.FileName;

                packageFeedData["PackageFeedFileVersion"] = packageFeed.DetectionMethodData.FileVersion;

                packageFeedData["PackageFeedInstallationPath"] = packageFeed.DetectionMethodData.DirectoryPath;

                packageFeedData["PackageFeedPlatform"] = packageFeed.DetectionMethodData.Platform;
            }

            return packageFeedData;
        }
    }
}
