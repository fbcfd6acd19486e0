using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using AdminStudio.Logger;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Builds detection method data from a feed's primary file path, version and platform. A rooted
    /// path is split as it stands. Otherwise the first path segment is treated as an install
    /// location placeholder: it is stripped to letters, digits, apostrophes and spaces, checked
    /// against the environment, and rewritten as a %NAME% variable. The path is then split into
    /// file name and directory.
    /// </summary>
    public class PackageFeedDetectionMethodDataFactory
    {
        private const string REMOVE_SPECIAL_CHARACTERS = "[^0-9a-zA-Z' ']+";

        /// <summary>
        /// Returns null when the path or version is null, or when any step throws. Exceptions are
        /// logged by message only and never reach the caller.
        /// </summary>
        public static PackageFeedDetectionMethodData Create(string fullPath, string fileVersion, string platform)
        {
            try
            {
                if (!fullPath.IsNull() && !fileVersion.IsNull())
                {
                    return BuildPackageFeedDetectionMethodData(fullPath, fileVersion, platform);
                }
            }
            catch (Exception exception)
            {
                Logging.logger.Error(exception.Message);
            }

            return null;
        }

        private static PackageFeedDetectionMethodData BuildPackageFeedDetectionMethodData(string fullPath, string fileVersion, string platform)
        {
            // A rooted path such as "C:\App\app.exe" skips the placeholder rewrite entirely.
            return GetPackageFeedDetectionMethodData(Path.IsPathRooted(fullPath) ? fullPath : BuildDirectoryPath(fullPath), fileVersion, platform);
        }

        /// <summary>
        /// Example: "{ProgramFiles}\Vendor\app.exe" has first segment "{ProgramFiles}", which
        /// cleans to "ProgramFiles". When that environment variable is set, the segment becomes
        /// "%ProgramFiles%", giving "%ProgramFiles%\Vendor\app.exe". When the variable is not set,
        /// the problem is logged and an empty string is returned instead of a path.
        /// </summary>
        private static string BuildDirectoryPath(string fullPath)
        {
            string installPath = GetInstallPathPlaceHolder(fullPath);

            string placeHolder = RemoveSpecialCharacters(installPath);

            if (IsValidPlaceholder(placeHolder))
            {
                string[] path = fullPath.Split(Convert.ToChar(@"\"));

                path[0] = AddCharacterPadding(placeHolder, '%');

                return string.Join(@"\", path);
            }

            Logging.logger.Error($"{installPath} isn't a valid Package Feed place holder." + "Hence skipping adding of detection method.");

            return string.Empty;
        }

        private static PackageFeedDetectionMethodData GetPackageFeedDetectionMethodData(string path, string fileVersion, string platform)
        {
            var fileName = Path.GetFileName(path);

            var directoryPath = Path.GetDirectoryName(path);

            return new PackageFeedDetectionMethodData(fileName, fileVersion, directoryPath, platform);
        }

        private static string GetInstallPathPlaceHolder(string installPath)
        {
            // A path with no backslash yields the whole string as its first segment.
            return installPath.IsNullOrEmpty() ? null : installPath.Split(Convert.ToChar(@"\")).FirstOrDefault();
        }

        private static bool IsValidPlaceholder(string placeHolder)
        {
            // A placeholder is accepted only when an environment variable of that exact cleaned
            // name exists on this machine and is not empty.
            return placeHolder.IsNullOrEmpty() ? false : Environment.GetEnvironmentVariable(placeHolder).IsNullOrEmpty() ? false : true;
        }

        private static string RemoveSpecialCharacters(string placeHolder)
        {
            // Every run of characters outside the class is removed. For example, "[Program-Files]"
            // becomes "ProgramFiles".
            return placeHolder.IsNullOrEmpty() ? null : Regex.Replace(placeHolder, REMOVE_SPECIAL_CHARACTERS, string.Empty);
        }

        /// <summary>
        /// Example: "ProgramFiles", length 12, is padded right to 13 and then left to 14, giving
        /// "%ProgramFiles%". Null or empty input returns null.
        /// </summary>
        private static string AddCharacterPadding(string value, char Char)
        {
            if (!value.IsNullOrEmpty())
            {
                int length = value.Length;

                // Fill the left one character and the right one character gap with character '%'
                return value.PadRight(length + 1, Char).PadLeft(length + 2, Char);
            }

            return null;
        }
    }
}
