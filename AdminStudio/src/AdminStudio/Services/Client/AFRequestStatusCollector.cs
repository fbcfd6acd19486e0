/*
 * Tracks receipts announced by RequestStatusUpdatesEventArgs events and polls each one on a
 * background task until it leaves the New or Running state. The static constructor subscribes to
 * the event nexus, and each receipt it gets is enqueued and followed by a start request. The task
 * runs rounds of Poll separated by a pause. It stops itself once the receipt queue is empty, and
 * RequestStartTask takes the same _sync lock. Each poll result or failure is raised as a
 * StatusUpdatedEventArgs event.
 */
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace AdminStudio.Services.Client
{
	internal static class AFRequestStatusCollector
	{
		/// <summary>
		/// Pause in milliseconds between polling rounds, passed to Thread.Sleep, so a tracked
		/// receipt is polled about every 1.5 seconds plus the time a round takes.
		/// </summary>
		private const int INT_JOIN_WAIT = 1500;
		private static readonly ConcurrentQueue<Receipt> _receiptQueue;
		/// <summary>
		/// Holds the receipts to keep during one Poll pass; putting them straight back into
		/// _receiptQueue would let the draining loop dequeue them again and never finish.
		/// </summary>
		private static readonly ConcurrentQueue<Receipt> _processedQueue;
		private static Task _task;
		private static readonly object _sync = new object();

		static AFRequestStatusCollector()
		{
			_receiptQueue = new ConcurrentQueue<Receipt>();
			_processedQueue = new ConcurrentQueue<Receipt>();

			EventNexus.Subscribe((object sender, RequestStatusUpdatesEventArgs statusEvent) =>
			{
				AddSubscription(statusEvent.Receipt);
			});
		}

		/// <summary>
		/// Only TaskStatus.Running counts; a null task or a task in any other status reads as not
		/// running.
		/// </summary>
		private static bool IsTaskRunning()
		{
			return _task != null && _task.Status == TaskStatus.Running;
		}

		internal static void RequestStartTask()
		{
			lock (_sync)
			{
				if (IsTaskRunning())
					return;

				StartTask();
			}
		}

		/// <summary>
		/// Called only from RequestStartTask, so it always runs while _sync is held.
		/// </summary>
		private static void StartTask()
		{
			if (_receiptQueue.IsEmpty || IsTaskRunning())
				return;

			// The loop ends once the queue is empty. That check and the clearing of the task are
			// made under the same lock as a start request, so a later receipt starts a new task.
			_task = new Task(() =>
			{
				while (true)
				{
					lock (_sync)
					{
						if (_receiptQueue.IsEmpty)
						{
							_task = null;
							return;
						}
					}

					Poll();
					Thread.Sleep(INT_JOIN_WAIT);
				}
			});

			_task.Start();
		}

		/// <summary>
		/// Drains the queue once: each receipt is polled and reported, and the polled copy is kept
		/// for the next round only when the receipt's state as dequeued was New or Running.
		/// Receipts in any other state, or whose poll threw, are reported once and dropped.
		/// </summary>
		private static void Poll()
		{
			Receipt receipt = default(Receipt);

			while (_receiptQueue.TryDequeue(out receipt))
			{
				try
				{
					Receipt polledReceipt = ApplicationFrameworkInterface.PollReceipt(receipt);

					if (StateIsRunningOrNew(receipt))
					{
						_processedQueue.Enqueue(polledReceipt);
					}

					EventNexus.Raise(null, new StatusUpdatedEventArgs(polledReceipt));
				}
				catch (Exception e)
				{
					EventNexus.Raise(null, new StatusUpdatedEventArgs(receipt, e));
				}
			}

			receipt = null;

			while (_processedQueue.TryDequeue(out receipt))
			{
				_receiptQueue.Enqueue(receipt);
			}
		}

		private static bool StateIsRunningOrNewOrError(Receipt receipt)
		{
			return StateIsRunningOrNew(receipt) || receipt.State == TransactionState.Error;
		}

		private static bool StateIsRunningOrNew(Receipt receipt)
		{
			return receipt.State == TransactionState.New || receipt.State == TransactionState.Running;
		}

		private static void AddSubscription(Receipt receipt)
		{
			_receiptQueue.Enqueue(receipt);
			RequestStartTask();
		}
	}
}
