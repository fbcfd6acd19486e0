/*
 * Provides the shared behaviour of package conversion tasks: the Convert action type, plugins
 * implementing ISupportPackageConversion, and a package-history entry for each result. Before a
 * task is queued, ReadyTask can connect to the conversion's target file share, depending on the
 * ConnectPath flag set at construction. Derived tasks use the protected helpers to load conversion
 * data, find a target group path and save converted package details. Each helper opens a new
 * CatalogDataLayer on the given connection.
 */
using System;
using System.Security.Principal;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Enhanced class of Task to be used by Relocation and Convert.
    /// </summary>
    public abstract class PackageConversionBase : BaseTask
    {
        /// <summary>
        /// connectPath defaults to true, so derived tasks connect to the target share in ReadyTask
        /// unless they pass false.
        /// </summary>
        public PackageConversionBase(IClientAFInterface client, Receipt receipt, bool connectPath = true) : base(client, receipt)
        {
            ConnectPath = connectPath;
        }

        #region NOTE
        /// <summary>
        /// Determines if the object is a plugin or AFTask object.  Used for queuing up tasks.
        /// </summary>
        /// <returns></returns>
        public override bool IsPluginType() => true;
        #endregion

        #region NOTE
        /// <summary>
        /// Record the result of the Convert to the package's Action History.
        /// </summary>
        /// <returns></returns>
        #endregion
        public override void RecordHistory(string message)
        {
            // The entry goes to the package identified by Receipt.PackageID, under the
            // converted-description action type, on the client's connection.
            EventNexus.Raise(this, new PackageHistoryEventArgs(Client.Connection, ActionType.ConvertedDescription, message, Receipt.PackageID));
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.Convert;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportPackageConversion);
        }

        public override string TaskName => "Convert Package";

        public override bool ReadyTask()
        {
            // Without ConnectPath, or with an empty target directory, no share is contacted and
            // the task counts as ready.
            if (ConnectPath && !string.IsNullOrEmpty(Receipt.PackageConversionData.TargetDirectory))
            {
                string serverUser = null;
                string password = null;
                bool useServerAuth = false;

                // With useServerAuth false, the name reported is the current Windows identity, and
                // ConnectToShare receives a null user and password.
                string user = useServerAuth ? serverUser : WindowsIdentity.GetCurrent().Name;

                // Argument {3} is the line break, so the path, user and method each print on their
                // own indented line.
                ReportMessage("Connecting to file share...{3}\tPath: '{0}'{3}\tUser: '{1}'{3}\tAuthentication Method: {2}",
                    Receipt.PackageConversionData.TargetDirectory, user, useServerAuth ? "Server" : "Windows", Environment.NewLine);

                if (!WNetConnection.ConnectToShare(Receipt.PackageConversionData.TargetDirectory, serverUser, password))
                {
                    ReportMessage("\tUnable to connect to share path {0} using user {1}{2}\tShare connection failure reason: {3}{4}",
                        Receipt.PackageConversionData.TargetDirectory, user, Environment.NewLine, WNetConnection.ConnectionResultMessage, Environment.NewLine);
                    // Returning false keeps the task from being queued, since ReadyTask reports
                    // whether it is ready to run.
                    return false;
                }

                ReportMessage("\tSuccessfully connected to file share.{0}", Environment.NewLine);
            }

            return true;
        }

        protected bool ConnectPath { get; set; }

        protected void LoadPackageData(Guid pluginId, IFNConnectionInfo connection, IDeploymentTypeConversionRequest conversionData, IProgressReport progress)
        {
            // Null conversion data means there is nothing to load, so the call does nothing.
            if (conversionData == null) return;

            // Loading is tied to this receipt's ID and cancel token, and messages go through
            // ReportMessage.
            new CatalogDataLayer(connection).LoadPackageConversionActionData(pluginId, this.Receipt.ReceiptID, this.Receipt.CancelTokenSource.Token, conversionData, progress, ReportMessage);
        }

        protected string GetTargetASGroupPath(int packageId, IFNConnectionInfo connection, IProgressReport progress)
        {
            return new CatalogDataLayer(connection).GetTargetASGroupPathFromPackage(this.Receipt.ReceiptID, this.Receipt.CancelTokenSource.Token, packageId, progress, ReportMessage);
        }

        protected bool UpdateConvertedPackageDetails(IFNConnectionInfo connection, int packageId, out string displayedProductName, IDeploymentTypeConversionRequest conversionData, IProgressReport progress)
        {
            return new CatalogDataLayer(connection).UpdateConvertedPackageDetails(conversionData, packageId, out displayedProductName, ReportMessage);
        }
    }
}
