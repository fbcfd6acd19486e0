/*
 * Provides the shared behaviour of wrap tasks: the Wrap action type, plugins implementing
 * ISupportWrapPackage, and a package-history entry for each result. ReadyTask can first connect to
 * a target file share, depending on the ConnectPath flag set at construction. A failed connection
 * makes the task not ready.
 */
using System;
using System.Security.Principal;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Enhanced class of Task to be used by Wrap.
    /// </summary>
    public abstract class WrapPackageBase : BaseTask
    {
        /// <summary>
        /// connectPath defaults to true; a derived task that does not need the share connection
        /// either passes false or overrides ReadyTask.
        /// </summary>
        public WrapPackageBase(IClientAFInterface client, Receipt receipt, bool connectPath = true) : base(client, receipt)
        {
            ConnectPath = connectPath;
        }

        #region NOTE
        /// <summary>
        /// Determines if the object is a plugin or AFTask object.  Used for queuing up tasks.
        /// </summary>
        /// <returns></returns>
        #endregion
        public override bool IsPluginType() => true;

        #region NOTE
        /// <summary>
        /// Record the result of the Convert to the package's Action History.
        /// </summary>
        /// <returns></returns>
        #endregion
        public override void RecordHistory(string message)
        {
            // The history entry is written against Receipt.PackageID using the
            // converted-description action type.
            EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, ActionType.ConvertedDescription, message, Receipt.PackageID));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Wrap;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportWrapPackage);
        }

        public override string TaskName => "Wrap Package";

        public override bool ReadyTask()
        {
            // The connection is attempted only when ConnectPath is set and the conversion data's
            // target directory is non-empty; otherwise the task is ready at once.
            if (ConnectPath && !string.IsNullOrEmpty(Receipt.PackageConversionData.TargetDirectory))
            {
                string serverUser = null;
                string password = null;
                bool useServerAuth = false;

                // useServerAuth is false here, so the user shown is the current Windows identity
                // and null credentials go to ConnectToShare.
                string user = useServerAuth ? serverUser : WindowsIdentity.GetCurrent().Name;

                ReportMessage("Connecting to file share...{3}\tPath: '{0}'{3}\tUser: '{1}'{3}\tAuthentication Method: {2}",
                    Receipt.WrapData.TargetPath, user, useServerAuth ? "Server" : "Windows", Environment.NewLine);

                if (!WNetConnection.ConnectToShare(Receipt.PackageConversionData.TargetDirectory, serverUser, password))
                {
                    ReportMessage("\tUnable to connect to share path {0} using user {1}{2}\tShare connection failure reason: {3}{4}",
                        Receipt.WrapData.TargetPath, user, Environment.NewLine, WNetConnection.ConnectionResultMessage, Environment.NewLine);
                    // A failed share connection leaves the task not ready, after the failure
                    // reason from WNetConnection is reported.
                    return false;
                }

                ReportMessage("\tSuccessfully connected to file share.{0}", Environment.NewLine);
            }

            return true;
        }

        protected bool ConnectPath { get; set; }
    }
}
