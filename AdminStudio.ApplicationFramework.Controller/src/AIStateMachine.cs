/*
 * Drives auto import with a polling timer that switches between Idle and Waiting. While not
 * waiting, it asks the AutoImport instance to start the next import. While waiting, it checks the
 * receipt given through SetActiveReceipt until that receipt completes. A completed receipt updates
 * the import request status and is then deleted through an event.
 */
namespace AdminStudio.ApplicationFramework.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    using AdminStudio.ApplicationFramework.Events;
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.ApplicationFramework.DataAccessLayer;
    using AdminStudio.SCCM.Model;
    using PluginInfo;
    using AdminStudio.ApplicationFramework.Shared;
    using PluginInfo.Enums;
    using AdminStudio.Utilities;
    using AdminStudio.Utilities.Provider;
    using AdminStudio.Utilities.Model;
    using AdminStudio.Logger;
    using StringExtensions = AdminStudio.Utilities.StringExtensions;

    [Obsolete]
    public class AIStateMachine
    {
        private Timer _StateMachineTimer;
        AutoImport AI;
        private Receipt _activeReceipt { get; set; }
        private StateMachineState _CurrentState;

        /// <summary>
        /// The timer starts at once with a five-minute interval, so the first check comes five
        /// minutes after construction, on a thread-pool thread.
        /// </summary>
        public AIStateMachine(AutoImport ai)
        {
            AI = ai;
            _StateMachineTimer = new Timer();
            _StateMachineTimer.Interval = 5*60 * 1000;
            _StateMachineTimer.Elapsed += StateMachineTimer_Elapsed;
            _StateMachineTimer.AutoReset = true;
            _CurrentState = StateMachineState.Idle;
            _StateMachineTimer.Start();
        }

        public void SetActiveReceipt(Receipt receipt)
        {
            _activeReceipt = receipt;
        }

        private void StateMachineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Waiting with a completed receipt gives Idle, a state other than Waiting that starts
            // an import gives Waiting, and anything else keeps its state. Because of the &&
            // short-circuit, CheckAndKickOffImport is never called while Waiting.
            _CurrentState = _CurrentState == StateMachineState.Waiting && IsReceiptCompleted() ? StateMachineState.Idle :
               _CurrentState != StateMachineState.Waiting && AI.CheckAndKickOffImport() ? StateMachineState.Waiting : _CurrentState;

             // Idle polls every 5 minutes, any other state every 5 seconds.
             _StateMachineTimer.Interval = _CurrentState == StateMachineState.Idle ? 5*60 * 1000 : 5000; 
        }

        /// <summary>
        /// Needs a non-null _activeReceipt. An unfinished receipt is replaced by the first receipt
        /// returned from a GetReceiptsByID event, and false is returned even if that fresh copy is
        /// already complete, so completion is only acted on at the next tick.
        /// </summary>
        private bool IsReceiptCompleted()
        {
            if (_activeReceipt.State != TransactionState.Completed && _activeReceipt.State != TransactionState.CompletedAsNoOp)
            {
                List<Receipt> receiptList = new List<Receipt>() { _activeReceipt };
                ConsumerMessageEventArgs e = new ConsumerMessageEventArgs(receiptList, MessageAction.GetReceiptsByID);
                Events.EventNexus.Raise<ConsumerMessageEventArgs>(this, e);
                _activeReceipt = e.Receipts[0];
            }
            else if (_activeReceipt.State == TransactionState.Completed || _activeReceipt.State == TransactionState.CompletedAsNoOp)
            {
                AI.UpdateAutoImportRequest(_activeReceipt.FileName, _activeReceipt.State == TransactionState.Completed ? AutoImportStatus.Imported : AutoImportStatus.SkipImported);
                DeleteReceiptEventArgs e = new DeleteReceiptEventArgs(new List<Receipt>() { _activeReceipt });
                Events.EventNexus.Raise<DeleteReceiptEventArgs>(this, e);
                _activeReceipt = null;
                return true;
            }

            return false;
        }        
    }
}
