using System;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;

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
            IResultObject folder = extension.Query(query).FirstOrDefault();
            if (folder == null)
            {
                folder = extension.Connection.CreateInstance("SMS_ObjectContainerNode");
                folder["Name"].StringValue = folderName;
                folder["ObjectType"].IntegerValue = SCCMExtension.ApplicationObjectType;
                folder["ParentContainerNodeID"].IntegerValue = 0;
                folder.Put();
                folder.Get();
            }

            installPath = @"Applications\" + folderName;
            return folder["ContainerNodeID"].IntegerValue;
        }

        /// <summary>
        /// Whether the site holds a latest revision of an object of the class SMS_&lt;objectType&gt;
        /// whose model name is "scopeId/nameOrId" or whose display name is nameOrId.
        /// </summary>
        public static bool ExistInSCCM(string objectType, string nameOrId, string scopeId, SCCMExtension extension)
        {
            return extension.FindLatest("SMS_" + objectType, nameOrId, scopeId) != null;
        }
    }
}
