using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.Reg;
using System;
using System.Collections.Generic;
using System.Timers;

namespace AdminStudio.ApplicationFramework.Controller
{
    internal partial class PackageFeedScheduler
    {
        #region Public members

        public IFNConnectionInfo Connection { get; private set; }

        #endregion

        #region Private members

        private object objLock = new object();
        private Timer _stateMachineTimer;
        private StateMachineState _currentState;
        private TransactionManager _transactionManager;
        private Receipt _activeReceipt { get; set; }

        #endregion

        #region Constructor
        public PackageFeedScheduler(IFNConnectionInfo connection, TransactionManager tm)
        {
            Connection = connection;
            _transactionManager = tm;
        }
        #endregion

        public void Start()
        {
            InstantiateStateMachine();
        }

        /// <summary>
        /// Instantiate the state machine, configure its interval and start the timer.
        /// </summary>
        private void InstantiateStateMachine()
        {
            Double syncInterval = GetPackageFeedSyncInterval();

            // Disable the timer, in the case that automatic sync is no longer configured.
            if (syncInterval <= 0)
            {
                // With no positive interval the existing timer only stops, it is not disposed, and
                // the state is left as it was.
                _stateMachineTimer?.Stop();

                return;
            }

            // The old timer is disabled and disposed before it is replaced, so only one Elapsed
            // handler stays active.
            DisposeIfIntervalChanged();

            _stateMachineTimer = new Timer();

            // Set the interval to the first value needed before the next refresh. 
            // This is needed since TimeSpan cannot be overridden at runtime.
            _stateMachineTimer.Interval = syncInterval;

            _stateMachineTimer.Elapsed += new ElapsedEventHandler(StateMachineTimer_Elapsed);
            // AutoReset keeps the timer firing every interval; each tick either polls the running
            // sync or tries to start a new one.
            _stateMachineTimer.AutoReset = true;

            _currentState = StateMachineState.Idle;
            _stateMachineTimer.Enabled = true;
        }

        /// <summary>
        /// Dispose and Null the timer to reset it to new values.
        /// </summary>
        private void DisposeIfIntervalChanged()
        {
            if (_stateMachineTimer != null)
            {
                _stateMachineTimer.Enabled = false;
                _stateMachineTimer.Dispose();
            }
        }

        private void StateMachineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Logging.logger.Info($"Triggered Package Feed Sync timer event at {e.SignalTime}");

            // Waiting becomes Idle once the receipt is Completed or Cancelled; any other state
            // becomes Waiting if a sync starts, and otherwise stays as it is.
            _currentState = (_currentState == StateMachineState.Waiting && IsReceiptCompleted())
                ? StateMachineState.Idle
                : (_currentState != StateMachineState.Waiting && StartPackageFeedSync() ? StateMachineState.Waiting : _currentState);

            if (_currentState == StateMachineState.Idle)
            {
                Double newInterval = GetPackageFeedSyncInterval();

                // Sync interval has changed in a prev event, instantiate the state machine.
                if (_stateMachineTimer.Interval != newInterval)
                {
                    InstantiateStateMachine();
                }
            }
        }

        /// <summary>
        /// Check for Canceled and Completed transactions.
        /// </summary>
        /// <returns><c>true</c> if completed/cancelled else <c>false</c></returns>
        private bool IsReceiptCompleted()
        {
            // A receipt that is still running is refreshed through a RequestReceipt event, and the
            // copy returned in the args replaces the stored one.
            if (_activeReceipt.State != TransactionState.Completed &&
                _activeReceipt.State != TransactionState.Cancelled)
            {
                var args = new ConsumerMessageEventArgs(new List<Receipt> { _activeReceipt }, MessageAction.RequestReceipt);

                EventNexus.Raise(this, args);

                _activeReceipt = args.Receipts[0];

                return false;
            }

            if (_activeReceipt.State == TransactionState.Completed ||
                _activeReceipt.State == TransactionState.Cancelled)
            {
                LogSyncDetails(_activeReceipt.State);

                var eventArgs = new DeleteReceiptEventArgs(new List<Receipt> { _activeReceipt });

                EventNexus.Raise(this, eventArgs);

                // Clearing the receipt after its deletion event means only a newly started sync
                // can set it again.
                _activeReceipt = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Start the Package Feed Sync by triggering the event and saving the event args.
        /// </summary>
        /// <returns>true if True Sync starts else false</returns>
        private bool StartPackageFeedSync()
        {
            // A sync starts only when there are no queued client requests and no active receipts,
            // so it runs only when the system is idle.
            if (ApplicationFramework.Controller.RequestQueue.QueueCount <= 0 &&
                _transactionManager.ActiveReceiptsCount <= 0)
            {
                lock (objLock) // guard the following instructions
                {
                    var eventArgs = new PackageFeedArgs(Connection, new PackageFeedRequestData { RequestType = PackageFeedRequestType.TrueSync });

                    // Raise event to start Package Feed Sync.
                    EventNexus.Raise(this, eventArgs);

                    //Capture the feed sync job started time.
                    Logging.logger.Info($"Triggered Package Feed Sync event at {DateTime.Now}");

                    //Save the receipt so that we can use this to stop/start/check the TrueSync status.
                    _activeReceipt = eventArgs.ClientRequest[0].Receipt;
                }// guard ends here
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Get interval between Package Feed syncs.
        /// The value of HKLM/Software/Welrotec Software/AdminStudio/Application Source/PackageFeedSyncInterval
        /// is considered as hours, capped at 480 and defaulting to 24 when not set.
        /// If the value configured is "testsync" then we convert that to 5 minutes for testing purposes.
        /// </summary>
        /// <returns>Timespan in milliseconds between Package Feed Syncs.</returns>
        private double GetPackageFeedSyncInterval()
        {
            // If the value is missing, the default is 24, which means 24 hours, or 86,400,000 ms.
            object value = RegHelper.regMachineSftISASxx.GetValue("PackageFeedSyncInterval", 24);

            if (value.ToString().ToLower() == "testsync")
            {
                return TimeSpan.FromMinutes(5).TotalMilliseconds;
            }

            // Non-numeric text other than "testsync" throws here, and zero or negative hours
            // switch the timer off in InstantiateStateMachine.
            int hours = Convert.ToInt32(value);

            // The upper cap is 480 hours, or 1,728,000,000 ms, which is below the Timer limit of
            // int.MaxValue ms.
            hours = hours > 480 ? 480 : hours;

            return TimeSpan.FromHours(hours).TotalMilliseconds;
        }

    }
}
