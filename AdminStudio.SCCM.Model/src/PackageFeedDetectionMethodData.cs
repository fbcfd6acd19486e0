/*
 * Holds a detection method's file name, file version, directory path and platform. All four are
 * set once through the constructor and have no setters.
 */
namespace AdminStudio.SCCM.Model
{
    public class PackageFeedDetectionMethodData
    {
        public string FileName { get; }

        public string FileVersion { get; }

        public string DirectoryPath { get; }

        public string Platform { get; }

        public PackageFeedDetectionMethodData(string fileName, string fileVersion, string directoryPath, string platform)
        {
            FileName = fileName;

            FileVersion = fileVersion;

            DirectoryPath = directoryPath;

            Platform = platform;
        }
    }
}
