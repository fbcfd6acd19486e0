/*
 * Event arguments for receipt tracking: RequestStatusUpdatesEventArgs asks for a receipt to be
 * polled, and StatusUpdatedEventArgs carries a polled receipt back, with Exception set when
 * polling failed.
 */
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using System;

namespace AdminStudio.Services.Client
{
	public abstract class BaseStatusEventArgs : BaseEventArgs
	{
		public BaseStatusEventArgs(Receipt receipt)
		{
			Receipt = receipt;
		}

		public Receipt Receipt
		{
			get;
			private set;
		}
	}

	public class StatusUpdatedEventArgs : BaseStatusEventArgs
	{
		public StatusUpdatedEventArgs(Receipt receipt) : base(receipt) { }

		/// <summary>
		/// Used when polling threw; the collector passes the receipt as it was before the failed
		/// poll.
		/// </summary>
		public StatusUpdatedEventArgs(Receipt receipt, Exception exception)
			: base(receipt)
		{
			this.Exception = exception;
		}

		public Exception Exception
		{
			get;
			private set;
		}
	}

	public class RequestStatusUpdatesEventArgs : BaseStatusEventArgs
	{
		public RequestStatusUpdatesEventArgs(Receipt receipt) : base(receipt) { }
	}
}
