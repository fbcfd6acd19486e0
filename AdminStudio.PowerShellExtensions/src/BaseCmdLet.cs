/*
 * Gives the AdminStudio cmdlets a shared lifecycle: BeginProcessing checks the license, loads
 * platform settings, asks the derived class to validate its parameters and imports helper modules,
 * stopping with a terminating error on failure. For long-running requests, a derived cmdlet
 * launches a BackgroundWorker and calls RequestStatusUpdates, which subscribes to EventNexus and
 * raises one request event per receipt. It then waits in PumpMessagesAndWait or
 * WaitForRequestToComplete. OnStatusUpdateEvent filters status events by ReceiptID, records the
 * latest message and state, and pushes messages through the worker into _progressItems, which is
 * drained on the pipeline thread. EndProcessing and StopProcessing release the last receipt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Platform.Core;
using AdminStudio.Platform.Exceptions;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Unit passed from the worker side to the pipeline thread: a progress message, an error, or a
    /// result object.
    /// </summary>
    public struct ProgressItem
    {
        /// <summary>
        /// Each constructor chains to this() so the struct's auto-property backing fields are
        /// assigned before the private setters are used.
        /// </summary>
        public ProgressItem(string message, int progress) : this()
        {
            Message = message;
            Progress = progress;
            Exception = null;
            Result = null;
        }
        public ProgressItem(string message, Exception error) : this()
        {
            Message = message;
            // Int32.MinValue marks items that carry no percentage, as for result items below.
            Progress = Int32.MinValue;
            Exception = error;
            Result = null;
        }
        public ProgressItem(string message, object result) : this()
        {
            Message = message;
            Progress = Int32.MinValue;
            Exception = null;
            Result = result;
        }

        public string Message { get; private set; }
        public int Progress { get; private set; }
        public Exception Exception { get; private set; }
        public Object Result { get; private set; }
    }

    public abstract class BaseCmdLet : PSCmdlet
    {
        /// <summary>
        /// Set to false when the license or parameter check in BeginProcessing fails.
        /// </summary>
        protected bool _minimumArgsPresent = true;
        /// <summary>
        /// When false, ReleaseReceipt keeps the last receipt instead of releasing it.
        /// </summary>
        protected bool _autoReleaseReceipt = true;
        protected const int INT_JOIN_TIMEOUT = 100;
        protected const string STR_PROVIDER = "PROVIDER=SQLNCLI11;";
        /// <summary>
        /// Filled by ReportProgress and read by PumpMessagesAndWait and ProcessCompleted; a
        /// concurrent queue because writer and reader can run on different threads.
        /// </summary>
        protected readonly ConcurrentQueue<ProgressItem> _progressItems = new ConcurrentQueue<ProgressItem>();
        internal Guid ReceiptID { get; set; }
        internal string LastMessage { get; set; }
        internal List<string> DataMessages { get; private set; }
        internal TransactionState LastTransactionState { get; set; }
        internal PlatformSettings Settings { get; set; }
        protected Receipt LastReceipt { get; set; }
        protected PluginInfo.TransactionMessageType LastMessageType { get; private set; }
        protected BackgroundWorker _worker;

        protected abstract string GetScriptDisplayName();

        public string ConnectionString
        {
            get
            {
                string connectionString = Settings.ConnectionString;
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    // RaiseErrorAndStop throws a terminating error, so the empty string is not
                    // normally returned.
                    RaiseErrorAndStop("Connection String not found", "Missing_Connection_String", ErrorCategory.ResourceUnavailable);
                    return string.Empty;
                }
                return connectionString;
            }
        }

        protected string ManagedConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ConnectionString))
                {
                    return string.Empty;
                }
                // Strips the prefix by length without checking that it is there:
                // "PROVIDER=SQLNCLI11;Data Source=x" becomes "Data Source=x", and a string shorter
                // than the prefix makes Substring throw.
                return ConnectionString.Substring(STR_PROVIDER.Length);
            }
        }

        /// <summary>
        /// Override this method in a derived BaseCmdLet to ensure ALL the must-have input parameters were specified.
        /// This method is internally called from BeginProcessing.
        /// </summary>
        protected abstract bool EnsureMinimumParametersPassed();

        /// <summary>
        /// Launches a worker thread to safely enable asynchronous receipt polling and status processing
        /// </summary>
        /// <param name="workerThreadProc">The method to invoke</param>
        protected void LaunchWorkerThread(DoWorkEventHandler workerThreadProc)
        {
            // Disposes any earlier worker first, so _worker always refers to the newest one.
            DisposeWorkerThread();

            _worker = new BackgroundWorker();
            _worker.DoWork += workerThreadProc;
            _worker.WorkerReportsProgress = true;
            _worker.ProgressChanged += ReportProgress;
            _worker.RunWorkerCompleted += ProcessCompleted;
            // The cmdlet itself is passed as the DoWork argument, so the handler can reach it
            // through e.Argument.
            _worker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Allows the derived cmdlet to properly dispose of the BackgroundWorker if an operation has been cancelled, or otherwise needs to be swept
        /// clean prior to processing another receipt
        /// </summary>
        protected void DisposeWorkerThread()
        {
            if (_worker != null)
            {
                _worker.Dispose();
                // Clearing the field also ends PumpMessagesAndWait and makes OnStatusUpdateEvent
                // ignore later normal updates.
                _worker = null;
            }
        }

        /// <summary>
        /// Cleanup handlers, terminate threads, and release all transaction receipts
        /// </summary>
        protected virtual void ReleaseReceipt()
        {
            if (_autoReleaseReceipt && LastReceipt != null)
            {
                ApplicationFrameworkInterface.ReleaseRequest(LastReceipt);
                // Cleared so a second call, such as EndProcessing after StopProcessing, does not
                // release the same receipt again.
                LastReceipt = null;
            }

            DisposeWorkerThread();
        }

        protected override void EndProcessing()
        {
            ReleaseReceipt();
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            // Read once into a local so the null check and the cancel use the same receipt even if
            // a status event replaces LastReceipt meanwhile.
            Receipt receipt = LastReceipt;
            // The request is cancelled only when PowerShell is stopping the pipeline; when
            // RaiseErrorAndStop calls this directly without a stop, the receipt is just released.
            if (Stopping && receipt != null)
            {
                var afInterface = new ApplicationFrameworkInterface(ManagedConnectionString);
                afInterface.CancelRequest(receipt);
            }
            ReleaseReceipt();
            base.StopProcessing();
        }

        /// <summary>
        /// Queues transaction messages reported by the worker thread as progress items
        /// </summary>
        protected virtual void ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            // Only TransactionMessage states are queued; anything else reported through the worker
            // is dropped.
            var message = e.UserState as TransactionMessage;
            if (message != null)
            {
                _progressItems.Enqueue(new ProgressItem(message.Text, e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Derived cmdlets should override this method to handle specific UI display at the end of receipt processing - such as WaitForRequestToComplete
        /// </summary>
        protected virtual void ProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_progressItems.Any())
            {
                // Waits 500 ms once whatever the queue size, and does not drain the queue itself.
                Thread.CurrentThread.Join(500);
            }
        }

        /// <summary>
        /// Use this method to really have to process report the progress of a specific outstanding receipt - it ties up the main PowerShell console
        /// until the specified receipt completes
        /// </summary>
        protected void WaitForRequestToComplete()
        {
            // LastTransactionState changes only in OnStatusUpdateEvent, so this loop, checking
            // every 100 ms, ends only after a status event moves the state out of pending; it does
            // not drain _progressItems.
            while (LastTransactionState.PendingState())
            {
                Thread.CurrentThread.Join(INT_JOIN_TIMEOUT);
            }
        }

        /// <summary>
        /// Sets up the Message Nexus to listen for messages on the supplied transaction receipts so this console's
        /// progress can be simultaneously displayed as the background receipts are processed
        /// </summary>
        protected void RequestStatusUpdates(IEnumerable<IClientRequest> requests)
        {
            Logging.logger.Debug("Beginning status request updates");
            // An empty list ends with an exception before anything is subscribed.
            if (!requests.Any())
            {
                Logging.logger.Error("Request list is empty");
                throw new ArgumentNullException(nameof(requests), "Empty request result back from AF Command");
            }

            // Subscribing before the request events are raised lets updates for these receipts
            // reach OnStatusUpdateEvent.
            EventNexus.Subscribe<StatusUpdatedEventArgs>(OnStatusUpdateEvent);
            foreach (var request in requests)
            {
                if (request == null)
                {
                    Logging.logger.Debug("Request is null");
                    // A null request ends the method, leaving any later requests without a request
                    // event.
                    return;
                }
                var receipt = request.Receipt;
                Logging.logger.Debug($"Request receipt is {receipt}");

                // These fields are reset per request, so after the loop they track only the last
                // receipt; status events for earlier receipts fail the ReceiptID check.
                ReceiptID = receipt.ReceiptID;
                LastMessage = string.Empty;
                LastTransactionState = TransactionState.Pending;
                LastMessageType = PluginInfo.TransactionMessageType.Success;
                DataMessages = new List<string>();

                EventNexus.Raise(this, new RequestStatusUpdatesEventArgs(receipt));
            }
            Logging.logger.Debug("Exiting status request updates");
        }

        /// <summary>
        /// Loops through all the received progress items until the background thread has signaled it's done.
        /// </summary>
        /// <param name="iterationDelay">Number of milliseconds to sleep during each loop</param>
        protected virtual void PumpMessagesAndWait(int iterationDelay = 150)
        {
            // Loops while the worker runs and until the queue is empty, so items queued just
            // before completion are still written; returns at once if no worker was launched.
            while (_worker != null && (_worker.IsBusy || _progressItems.Any()))
            {
                ProgressItem item;
                while (_progressItems.TryDequeue(out item))
                {
                    if (item.Exception == null)
                    {
                        if (!string.IsNullOrEmpty(item.Message))
                        {
                            // The activity text combines the full type name and the display name,
                            // e.g. "AdminStudio.PowerShellExtensions.ASGetPackageJavaSummary
                            // [ASGetPackageJavaSummary]".
                            WriteProgress(
                                new ProgressRecord(0, string.Format("{0} [{1}]", GetType(), GetScriptDisplayName()),
                                item.Message));
                        }
                    }
                    else
                    {
                        // The item's message is used as the error ID of the record.
                        WriteError(new ErrorRecord(item.Exception, item.Message, ErrorCategory.OperationStopped, null));
                    }

                    // Checked for every item, so one item can both report progress or an error and
                    // write a result.
                    if (item.Result != null)
                    {
                        WriteObject(item.Result);
                    }
                }
                Thread.CurrentThread.Join(iterationDelay);
            }
        }

        protected PlatformSettings LoadPlatformSettings()
        {
            string settingsPath;
            if (!PlatformSettings.CheckSettingsFile(out settingsPath))
            {
                // RaiseErrorAndStop throws, so the constructor below only runs when the settings
                // file was found.
                RaiseErrorAndStop("PlatformSettings.xml not found.", "Settings_not_found", ErrorCategory.ResourceUnavailable);
            }

            return new PlatformSettings(settingsPath);
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // The license is checked first, so unlicensed or evaluation installs stop before
            // settings are read.
            if (!AdminStudioLicense.IsEnterpriseOrHigher() || AdminStudioLicense.IsEvalMode())
            {
                _minimumArgsPresent = false;
                RaiseErrorAndStop("Using AdminStudio Platform PowerShell extensions is not licensed.", "Ent_License_Misson", ErrorCategory.PermissionDenied);
            }

            // Most cmdlets can't really function in any meaningful way without access to a database,
            // so settings are de-facto a requirement.
            Settings = LoadPlatformSettings();

            // Runs after Settings is loaded, so derived checks may read settings or connection
            // strings.
            if (!EnsureMinimumParametersPassed())
            {
                _minimumArgsPresent = false;
                RaiseErrorAndStop("Minimum number/type of arguments missing.", "Minimum_arguments_missing", ErrorCategory.InvalidArgument);
            }

            string productLocation = RegistryHelper.GetProductLocation();
            // Development and build layouts keep the assemblies under "system" and installed
            // products under "Common"; the same four assemblies are imported either way.
            if (GeneralUtilities.IsDevOrBuildEnvironment())
            {
                // Doubling single quotes escapes them inside the single-quoted PowerShell literal,
                // so a folder named it's is passed as it''s.
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"system\AdminStudio.SCCM.Model.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"system\AdminStudio.Utilities.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"system\AdminStudio.Services.Client.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"system\AdminStudio.SCCM.Model.Disconnected.dll").Replace("'", "''")}'");
            }
            else
            {
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"Common\AdminStudio.Services.Client.dll").Replace("'", "''")}'");
                InvokeCommand.InvokeScript($"Import-Module -Name '{Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.Disconnected.dll").Replace("'", "''")}'");
            }
        }

        protected void RaiseErrorAndStop(string ExceptionMessage, string ErrorId, ErrorCategory category)
        {
            var targetException = new BaseException(ExceptionMessage);
            var err = new ErrorRecord(targetException, ErrorId, category, null);

            // StopProcessing runs first to cancel or release the current receipt;
            // ThrowTerminatingError then throws, so the caller never continues past this call.
            StopProcessing();
            ThrowTerminatingError(err);
        }

        void OnStatusUpdateEvent(object eventSender, StatusUpdatedEventArgs statusEvent)
        {
            Logging.logger.DebugFormat("status update event called {0}", DateTime.Now.ToShortTimeString());
            // An error event applies when it has no receipt or matches the current ReceiptID, even
            // if no worker is running; it marks the transaction as failed and, when a receipt is
            // present, adds the error text to its messages.
            if (null != statusEvent.Exception)
            {
                if (statusEvent.Receipt != null && statusEvent.Receipt.ReceiptID != ReceiptID)
                {
                    return;
                }
                LastTransactionState = TransactionState.Error;
                string msg = $"An error prevented successful communication with the server: {statusEvent.Exception.Message}";
                LastMessage = msg;
                if (statusEvent.Receipt != null)
                {
                    statusEvent.Receipt.Messages.Add(new TransactionMessage(msg, new Guid(), PluginInfo.TransactionMessageType.Error));
                }
                return;
            }

            // Normal updates are used only while a worker is busy, because progress is forwarded
            // through it.
            if (_worker == null)
            {
                Logging.logger.Debug("Worker thread is NULL");
                return;
            }

            if (!_worker.IsBusy)
            {
                Logging.logger.Debug("Worker thread is inactive");
                return;
            }

            if (statusEvent.Receipt == null)
            {
                Logging.logger.Debug("NULL receipt found in callback.");
                return;
            }
            if (statusEvent.Receipt.ReceiptID != ReceiptID)
            {
                Logging.logger.DebugFormat("Incorrect receipt ID: {0} != {1}", statusEvent.Receipt.ReceiptID.ToString(), ReceiptID.ToString());
                return;
            }

            Logging.logger.Debug("status update event called - updating progress");
            var messages = statusEvent.Receipt.GetAllMessages();

            foreach (var message in messages)
            {
                Logging.logger.DebugFormat("Msg Type: {0} - '{1}'", message.Type, message.Text);

                switch (message.Type)
                {
                    case PluginInfo.TransactionMessageType.Data:
                        // Data messages are collected for the caller but not forwarded as
                        // progress.
                        DataMessages.Add(message.Text);
                        break;
                    case PluginInfo.TransactionMessageType.Success:
                    case PluginInfo.TransactionMessageType.Warning:
                    case PluginInfo.TransactionMessageType.Error:
                        // A message replaces LastMessage when its type's enum value is equal to or
                        // higher than the kept one, so a later message of the same type wins but a
                        // lower-valued type does not.
                        if (LastMessageType <= message.Type)
                        {
                            LastMessage = message.Text;
                            LastMessageType = message.Type;
                        }
                        // Forwarded with percentage 0; ReportProgress turns it into a queued
                        // ProgressItem.
                        _worker.ReportProgress(0, new TransactionMessage(message.Text, statusEvent.Receipt.ReceiptID, message.Type));
                        break;
                    default:
                        Logging.logger.Error("Invalid transaction message type - " + message);
                        break;
                }
            }

            LastReceipt = statusEvent.Receipt;
            // State only moves to higher enum values, so a lower state in a later event cannot
            // step it back.
            if (statusEvent.Receipt.State > LastTransactionState)
            {
                LastTransactionState = statusEvent.Receipt.State;
            }
        }
    }

    /// <summary>
    /// Minimal subclass whose parameter check always fails, so BeginProcessing ends with a
    /// terminating error once the license and settings checks pass.
    /// </summary>
    public class TestBaseCmdLet : BaseCmdLet
    {
        protected override bool EnsureMinimumParametersPassed()
        {
            return false;
        }

        protected override string GetScriptDisplayName()
        {
            return "";
        }

        protected override void ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            // Expects a non-null UserState; a ProgressItem is requeued as a result item keeping
            // only Message and Result, and other states are ignored.
            if (e.UserState.GetType() == typeof(ProgressItem))
            {
                _progressItems.Enqueue(new ProgressItem(((ProgressItem)e.UserState).Message, ((ProgressItem)e.UserState).Result));
            }
        }
    }
}
