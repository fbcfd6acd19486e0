using System;
using System.Linq;
using System.Management;

using PluginInfo;
using AdminStudio.SCCM.Extension;

namespace AdminStudio.PlatformCore.Core
{
    /// <summary>
    /// Static SCCM operations the SCCM cmdlets call around an SCCMExtension: building its
    /// connection from stored credentials, resolving the target folder and testing whether an
    /// object already exists.
    /// </summary>
    public static class SCCMExtensionInterface
    {
        /// <summary>
        /// The SMS provider connection of a distribution connection: its server, site code and
        /// account (the password already decrypted).
        /// </summary>
        public static SccmExtensionBase GetSccmExtensionBase(DeploymentCredentials credentials)
        {
            return new SccmExtensionBase(credentials.Server, credentials.SiteName, credentials.UserName, credentials.Password);
        }

        /// <summary>
        /// The ContainerNodeID of the application folder with this name, created at the top level
        /// when missing; 0 for the root folder "Applications". installPath receives the folder's
        /// path as shown in the console.
        /// </summary>
        public static int GetTargetGroupId(SCCMExtension extension, string folderName, out string installPath)
        {
            installPath = folderName;
            if (string.Equals(folderName, "Applications", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            string query = string.Format("SELECT * FROM SMS_ObjectContainerNode WHERE ObjectType = {0} AND Name = '{1}'",
                SCCMExtension.ApplicationObjectType, SCCMExtension.Escape(folderName));
            ManagementObject folder = extension.Query(query).FirstOrDefault();
            if (folder == null)
            {
                using (var folderClass = new ManagementClass(extension.Scope, new ManagementPath("SMS_ObjectContainerNode"), null))
                {
                    folder = folderClass.CreateInstance();
                    folder["Name"] = folderName;
                    folder["ObjectType"] = SCCMExtension.ApplicationObjectType;
                    folder["ParentContainerNodeID"] = 0;
                    folder.Put();
                    folder.Get();
                }
            }

            using (folder)
            {
                installPath = @"Applications\" + folderName;
                return Convert.ToInt32(folder["ContainerNodeID"]);
            }
        }

        /// <summary>
        /// Whether the site holds a latest revision of an object of the class SMS_&lt;objectType&gt;
        /// whose model name is "scopeId/nameOrId" or whose display name is nameOrId.
        /// </summary>
        public static bool ExistInSCCM(string objectType, string nameOrId, string scopeId, SCCMExtension extension)
        {
            using (ManagementObject found = extension.FindLatest("SMS_" + objectType, nameOrId, scopeId))
            {
                return found != null;
            }
        }
    }
}
