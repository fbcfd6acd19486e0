/*
 * Base for tasks that talk to a distribution system. ReadyTask looks up stored credentials by the
 * deployment connection name and copies them into Receipt.DeploymentData. When enabled, it then
 * connects to the share, and finally requires a connection name and server. Derived tasks read
 * that filled-in data through CreateCredentialsFromDeploymentData, so ReadyTask must run before
 * they build credentials.
 */
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using PluginInfo;
using System.Collections.Generic;
using System.Security.Principal;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public abstract class DistributionBaseTask : BaseTask
    {
        /// <summary>
        /// connectShare defaults to true; tasks that pass false never touch the share.
        /// </summary>
        public DistributionBaseTask(IClientAFInterface client, Receipt receipt, bool connectShare = true)
            : base(client, receipt)
        {
            ConnectShare = connectShare;
        }

        public override bool ReadyTask()
        {
            var dal = new CatalogDataLayer(Receipt.Connection);
            var credentials = dal.GetDistributionCredentials(Receipt.DeploymentData.ConnectionName);
            // When no stored credentials exist, the deployment data is left as it came and only
            // the configuration check decides.
            if (credentials != null)
            {
                Receipt.DeploymentData.SiteName = credentials.Object;
                Receipt.DeploymentData.Server = credentials.Server;
                Receipt.DeploymentData.UserName = credentials.Username;
                Receipt.DeploymentData.ShareDirectory = credentials.ShareDirectory;
                Receipt.DeploymentData.Password = credentials.DecryptedPassword;

                // The share is contacted only when enabled and a share directory is stored;
                // otherwise this block is skipped.
                if (ConnectShare && !string.IsNullOrEmpty(credentials.ShareDirectory))
                {
                    string sharePassword = null;
                    string shareUsername = null;
                    // With server authentication, the stored share credentials are used. Otherwise both
                    // stay null and the connection uses the current Windows identity.
                    if (credentials.ShareServerAuthentication == ServerConnectionInfo.INT_ServerAuthentication)
                    {
                        shareUsername = credentials.ShareUsername;
                        sharePassword = credentials.DecryptedSharePassword;
                    }

                    var serverAuth = credentials.ShareServerAuthentication == ServerConnectionInfo.INT_ServerAuthentication;
                    // Only used in messages: the stored share user, or the current Windows account
                    // name under Windows authentication.
                    var user = serverAuth ? shareUsername : WindowsIdentity.GetCurrent().Name;

                    ReportMessage(
                        "Connecting to file share...{3}\tPath: '{0}'{3}\tUser: '{1}'{3}\tAuthentication Method: {2}",
                        credentials.ShareDirectory, user, serverAuth ? "Server" : "Windows",  System.Environment.NewLine);

                    if (!WNetConnection.ConnectToShare(credentials.ShareDirectory, shareUsername, sharePassword))
                    {
                        ReportMessage("\tUnable to connect to share path {0} for connection {1} using user {2}{3}\tShare connection failure reason: {4}{3}",
                            credentials.ShareDirectory, Receipt.DeploymentData.ConnectionName, user, System.Environment.NewLine, WNetConnection.ConnectionResultMessage);

                        // A share failure ends readiness before the configuration check runs.
                        return false;
                    }

                    ReportMessage("\tSuccessfully connected to file share.{0}", System.Environment.NewLine);
                }
            }

            // Runs after the copy, so stored credentials can supply a missing server.
            if (!Receipt.DeploymentData.IsConfigured())
            {
                ReportMessage("Failed to connect to deployment system. Please check your distribution configuration {0} has a server and share path defined.",
                    Receipt.DeploymentData.ConnectionName);
                return false;
            }

            return true;
        }

        protected bool ConnectShare { get; set; }


        public override bool IsPluginType()
        {
            return true;
        }

        protected static DeploymentCredentials CreateCredentialsFromDeploymentData(IDeploymentData deploymentData)
        {
            return new DeploymentCredentials(deploymentData.ConnectionName, deploymentData.Server, deploymentData.UserName, deploymentData.Password, deploymentData.SiteName, deploymentData.ShareDirectory, deploymentData.CustomData);
        }

        /// <summary>
        /// The site name and share directory default to empty strings and custom data to null, for
        /// callers with only a basic connection.
        /// </summary>
        protected static DeploymentCredentials CreateCredentialsFromConnection(string connectionName, string server, string username, string password,string sitename="",string shareDirectory="", Dictionary<string, string> customdata = null)
        {
            return new DeploymentCredentials(connectionName, server, username, password, sitename, shareDirectory, customdata);
        }
    }
}
