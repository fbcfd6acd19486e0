using System;
using System.Linq;
using System.Threading.Tasks;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using System.Threading;
using AdminStudio.Utilities;


namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// Base for controller tasks: holds the client, receipt and cancel source, runs the plugin
    /// steps, and sets the receipt to Succeeded or Error when they finish.
    /// </summary>
    public abstract class BaseTask : ITask
	{
		public IClientAFInterface Client { get; private set; }
		protected Receipt Receipt { get; set; }
		protected CancellationTokenSource CancelSource { get; private set; }
        protected TransactionRequest Transaction { get; private set; }
		protected ProgressReport ProgressReport { get; private set; }
	
		public int MAX_EVAL_PACKAGES = 10; // Run a maximum of 10 evals at a time

		public BaseTask(IClientAFInterface client, Receipt receipt)
		{
			MethodHelper.ParamNullCheck(client, receipt);
        	Client = client;
			Receipt = receipt;
           	// The cancel source is the receipt's own, so cancelling the receipt also stops the
           	// steps started by ExecuteSequence.
           	CancelSource = receipt.CancelTokenSource;
			// Progress runs from 0 to 100 in steps of 1 and is tagged with the receipt ID so
			// reports reach this transaction.
			ProgressReport = new ProgressReport
			{	TransactionID = receipt.ReceiptID,
				Start = 0,
				End = 100,
				StepSize = 1
			};
		}		

        public abstract bool ReadyTask();

        public virtual string TaskName => this.GetType().ToString();

        public virtual bool SupportedPlugin(AvailablePlugins plugin)
        {
            if (plugin == null) return false;
            // A plugin qualifies only when its action matches this task type and it implements the
            // interface the task requires.
            return plugin.SupportedAction == this.GetTaskType()
                && (plugin.SupportsInterface(this.GetActionSupportedInterface()));
        }

		public abstract bool IsPluginType();
		public abstract void RecordHistory(string Text);
        public abstract AFActionType GetTaskType();   
     
		protected abstract bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null);
        public abstract Type GetActionSupportedInterface();

        // Provides a generic way to report updates to the UI
        protected virtual void ReportMessage(string message)
        {
            ReportMessageWithType(message);
        }

        // sends a formatted message to the UI
        protected virtual void ReportMessageWithType
            (string message, TransactionMessageType messageType = TransactionMessageType.Normal)
        {
            // The message goes to listeners through EventNexus and is also written to the console
            // and the debug log.
            ProviderMessageEventArgs messageArgs = new ProviderMessageEventArgs(new TransactionMessage(message, Receipt.ReceiptID, messageType));
			EventNexus.Raise(this, messageArgs);

			// Report message to the Console
			Console.WriteLine(message);
			Logger.Logging.logger.Debug(message); 
        }

		protected virtual string GetTaskSucceededMessage()
		{  
			return string.Format("{0} - Complete.", TaskName);
		} 
		
		protected virtual string GetTaskFailedMessage()
		{   
			return "A required process for this task failed";
		} 
		
        protected virtual void ReportMessage(string message, params object[] args)
        {
			// The message is a composite format string, so literal braces must be doubled or
			// string.Format throws.
			this.ReportMessage(string.Format(message, args));
        }

        // Runs a task (synchronously)
        public void RunTask(BasePlugin pluginInstance = null, AvailablePlugins ap = null)
        {
			try
			{
				if (IsPluginType())
				{
					// Plugin-type tasks cannot run without an instance; a null here is caught
					// below and turned into a task failure.
					MethodHelper.ParamNullCheck(pluginInstance);
				}
				
				bool executeResult = false;

				// With no plugin descriptor the steps run as not thread safe.
				if (ap == null)
				{	executeResult = ExecuteTasks(false, pluginInstance);
				}
				else
				{	executeResult = ExecuteTasks(ap.ThreadSafe, pluginInstance, ap);
				}

				// Finish the task based on the overall task state (Success/failed) 
				if (executeResult)
					FinalizeTask(pluginInstance);
				else
					TaskFailed(GetTaskFailedMessage());

			}
			catch (Exception ex)
			{
				// Any exception marks the receipt as Error and is never rethrown to the caller.
				this.TaskFailed(ex.Message);
				Logger.Logging.logger.Error(ex.StackTrace);
			} 
        }

        /// <summary>
        /// Raises a sub-task event and blocks, polling every stateCheckPeriod milliseconds, until
        /// every child receipt is complete. Returns false only when no handler took the event.
        /// </summary>
        protected bool InvokeSubTaskAndWait<T>(T eventArgs, int stateCheckPeriod = 150, bool autoAddChildReceipt = false) where T : BaseEventArgs
		{
			EventNexus.Raise<T>(this, eventArgs);

			if (!eventArgs.Handled)
				return false;

			// Only the first client request's receipt is added as a child; any further requests
			// are not waited on.
			if (autoAddChildReceipt && eventArgs.ClientRequest.Any())
				this.Receipt.ChildReceipts.Add(eventArgs.ClientRequest.First().Receipt);

			// If a child receipt never completes, this loop never ends, since there is no timeout.
			while (!Receipt.ChildReceiptsComplete())
				Thread.CurrentThread.Join(stateCheckPeriod);

			return true;
		}

        // By default, run the tasks in serial
        protected virtual bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null, AvailablePlugins ap = null)
        {
            return this.ExecuteTasks(threadSafe, pluginInstance);
        }
 
		// Exception handler for ExecuteSequence
		protected virtual void ErrorInTask(Task task)
		{
			// Only the first inner exception's message is reported.
			TaskFailed(task.Exception.InnerException.Message);
		}

		private void TaskFailed(string message)
		{
			UpdateReceiptWithStatus(TransactionState.Error);

			// An empty message still yields a readable error line.
			ReportMessageWithType((String.IsNullOrEmpty(message)
				? "No error information available"
				: message), TransactionMessageType.Error);
		}

		protected void FinalizeTask(BasePlugin instance = null)
		{
			UpdateReceiptWithStatus(TransactionState.Succeeded);

			ReportMessage(GetTaskSucceededMessage());
		}

		protected void RefreshReceipt()
		{
			Receipt = Client.Request.Receipt;
		}

		/// <summary>
		/// Sets the client's state first, then updates the controller's copy of this task's receipt.
		/// The task keeps its own receipt: in a request for a directory or for several items it is one
		/// child of the request's receipt.
		/// </summary>
		protected void UpdateReceiptWithStatus(TransactionState state)
		{
			// Communicate the change in status to the Client
			Client.UpdateRequestState(state);
			// Communicate the change in status to the Controller
			AFController.Manager.UpdateReceipt(Receipt, (r) => r.ChangeState(state));
		}

		/// <summary>
		/// Runs the steps one after another. Each step receives the previous step's result, and the
		/// first receives default(T). Returns the last result, or default(T) when a step throws or
		/// when cancellation stops the run.
		/// </summary>
		protected T ExecuteSequence<T>(params Func<T, T>[] procList)
		{
			// Add an action to handle the cancellation request
			Receipt.CancelTokenSource.Token.Register(this.HandleBaseCancel); 
			// kick this off with setting the transaction state
			try {
				// If cancellation comes before the first step, default(T) is returned, which
				// callers read as failure.
				T lastResult = default(T);
				// we're starting
				UpdateReceiptWithStatus(TransactionState.Started);

				foreach (var proc in procList)
				{
                    // not sure that we need cancellation token, but this provides a flag if we're already cancelled
					if (CancelSource.Token.IsCancellationRequested)
						return lastResult;

                    // create a task
					var procTask = new Task<T>(() => { return proc(lastResult); }, CancelSource.Token);

                    // set up the exception
                    procTask.ContinueWith((x) => this.ErrorInTask(x), TaskContinuationOptions.OnlyOnFaulted);

					// A fresh task is always in the Created state, so the else branch is only a
					// guard.
					if (procTask.Status == TaskStatus.Created)
					{
						// start it synchronously
						procTask.Start();
						// Reading Result blocks until the step ends, which keeps the steps in
						// order. A faulted step throws AggregateException here.
						lastResult = procTask.Result;
					}
					else
					{
						Logger.Logging.logger.ErrorFormat("This should not have happened!\n{0}", procTask.Status.ToString());
						Logger.Logging.logger.ErrorFormat("Task {0} was not in Created state.", procTask.GetType().ToString());
						throw new Exception(String.Format("Task {0} was in {1} state. Cannot start it.", procTask.GetType().ToString(), procTask.Status.ToString()));
					}
				}
				return lastResult;     
			}
			catch (AggregateException ex){
				ReportMessageWithType(ex.Message, TransactionMessageType.Error);
					Logger.Logging.logger.Error(ex);
				return default(T);
			} 
			catch (Exception ex)
			{
                Logger.Logging.logger.Error(ex);
				throw;
			}
		}
		
        public virtual void HandleBaseCancel()
		{
			try{
				// Throws when cancellation was requested, so the catch records Aborted. Cancelled
				// is set only when the token was not cancelled.
				Receipt.CancelTokenSource.Token.ThrowIfCancellationRequested();
				UpdateReceiptWithStatus(TransactionState.Cancelled);

			}catch{
			UpdateReceiptWithStatus(TransactionState.Aborted);
			}
		}
    }
}
