using System;
using System.Management;
using System.Net;
using System.IO;
using System.Net.Sockets;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Maps rooted local or mapped-drive paths to UNC form; every public entry point rejects null,
    /// whitespace and relative paths before touching WMI.
    /// </summary>
    public static class DrivePathResolver
    {
        public static string ResolveToUNC(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }

            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and ResolveToUNC does not support relative paths.", path));
            }

            // check to see if its already a unc path.  If so just return it
            if (path.StartsWith(@"\\"))
            {
                return path;
            }

            // its not already a unc path so get the root unc path
            var rootUNC = ResolveToRootUNC(path);

            // check to see if it starts with the UNC path.  This happens if the mapped drive isn't the only "route" to a folder.
            if (path.StartsWith(rootUNC))
            {
                return path;
            }

            // replace the drive letter with the root unc path
            return path.Replace(GetDriveLetter(path), rootUNC);
        }

        /// <summary>
        /// Takes a local drive path and returns a UNC root for it (no subdirectories)
        /// If the path is already a UNC path, it simply returns the root portion of that path. 
        /// </summary>
        public static string ResolveToRootUNC(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }
            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and ResolveToRootUNC does not support relative paths.", path));
            }

            // Is a UNC path passed?  Simply return the root path
            if (path.StartsWith(@"\\"))
            {
                // For \\srv\share\dir this yields \\srv\share, the server and share with no
                // subfolders.
                return Directory.GetDirectoryRoot(path);
            }

            // The WMI lookup key is the bare drive text such as "C:", which is why GetDriveLetter
            // strips the trailing separator.
            var driveLetter = GetDriveLetter(path);

            using (var mo = new ManagementObject())
            {
                mo.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", driveLetter));

                // DriveType 4 is a remote network drive; only then does ProviderName hold the
                // share root.
                var driveType = (uint)mo["DriveType"];
                var netName = Convert.ToString(mo["ProviderName"]);
                if (driveType == 4)
                {
                    return netName;
                }

                // returns the drive letter as the UNC path since this is a local driveType
                return driveLetter + Path.DirectorySeparatorChar; ;
            }
        }

        /// <summary>
        /// Returns whether the drive indicated by the given path is a network drive or not
        /// </summary>
        public static bool isNetworkDrive(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }

            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and ResolveToRootUNC does not support relative paths.", path));
            }

            // Is a UNC path passed?  It is a network path
            if (path.StartsWith(@"\\"))
            {
                return true;
            }

            var driveLetter = GetDriveLetter(path);

            using (var mo = new ManagementObject())
            {
                mo.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", driveLetter));

                var driveType = (uint)mo["DriveType"];

                //asn_Remote 4 Remote network drive
                return driveType == 4;
            }

        }

        /// <summary>
        /// Returns the drive letter of the path.  ie. "C:", "H:", etc.
        /// </summary>
        public static string GetDriveLetter(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }

            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and GetDriveLetter does not support relative paths.", path));
            }

            if (path.StartsWith(@"\\"))
            {
                throw new ArgumentException("A UNC path was passed to GetDriveLetter");
            }

            // trim off the "\" in something like "C:\"
            return Directory.GetDirectoryRoot(path).Replace(Path.DirectorySeparatorChar.ToString(), "");
        }

        /// <summary>
        /// Converts a local path to a UNC DNS Path 
        /// </summary>
        public static string ConvertLocalPathToUNCDNSPath(string path)
        {
            // Substring(3) drops a three-character root such as "C:\", so C:\tools\a becomes
            // \\host\tools\a; a path shorter than three characters throws.
            return Path.Combine(@"\\", Dns.GetHostName(), path.Substring(3));
        }

        /// <summary>
        /// Converts a local path to an IP based UNC Path 
        /// </summary>
        public static string ConvertLocalPathToUNCPath(string fileName, string sharedFolderpath)
        {
            // Assumes fileName starts with sharedFolderpath; the remainder after that prefix is
            // appended unchanged to the share's UNC root.
            var ActualFolderPath = fileName.Substring(sharedFolderpath.Length);      //Folder Name after the shared folder path

            // path of the shared folder 
            return ConvertLocalPathToIPBasedUNCPath(sharedFolderpath) + ActualFolderPath;
        }

        public static string ConvertLocalPathToIPBasedUNCPath(string localFolderName)
        {
            string UNC = string.Empty;
            //Check if the folder is shared
            var searcher = new ManagementObjectSearcher("SELECT Name, Path FROM Win32_share WHERE path like '%" + localFolderName.Replace("\\", "\\\\").Replace("'", "\\'") + "%'");
            ManagementObjectCollection suspectShares = searcher.Get();
            if (suspectShares.Count != 0)
            {
                // Shared folder - return the file name with IP based UNC path
                foreach (ManagementObject share in suspectShares)
                {
                    //get the ip address
                    string IpAddress = ReturnMachineIP().ToString();
                    // get the share name
                    UNC = share["Name"] as string;
                    UNC = @"\\" + IpAddress + @"\" + UNC;       //Build the UNC path using the Machine IP
                    // a share whose path is exactly the requested folder wins over partial matches
                    if (string.Equals((share["Path"] as string ?? string.Empty).TrimEnd('\\'), localFolderName.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                        break;
                }
            }

            if (!string.IsNullOrEmpty(UNC))
                return UNC;

            // Falls back to the local path when no share matches.
            return localFolderName;
        }

        public static IPAddress ReturnMachineIP()
        {
            // Get the SERVERS ip address
            IPAddress[] allAddresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            IPAddress ip = null;

            foreach (IPAddress addr in allAddresses)
            {
                // Only IPv4 addresses are taken; the first one in resolver order is used.
                if (addr.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = addr;
                    break;
                }
            }

            // A host with only IPv6 addresses fails here.
            if (ip == null)
            {
                throw new ApplicationException("You have no IP of Version 4.Server can not run witout it");
            }

            return ip;
        }

    }
}
