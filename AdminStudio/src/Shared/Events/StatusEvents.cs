using System;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Events
{
	// Events about receipts, messages and progress, answered by the transaction manager and the
	// message handler in the host.

	/// <summary>
	/// Ask for the current state of the given receipts; the handler puts the tracked copies in
	/// Receipts.
	/// </summary>
	public class GetTransactionUpdateEventArgs : BaseEventArgs
	{
		public GetTransactionUpdateEventArgs(List<Receipt> receipts) : base(null)
		{
			Receipts = receipts ?? new List<Receipt>();
		}

		public List<Receipt> Receipts { get; private set; }
	}

	/// <summary>
	/// Ask for the current copy of one receipt; the handler replaces Receipt with it.
	/// </summary>
	public class CurrentReceiptArgs : BaseEventArgs
	{
		public CurrentReceiptArgs(Receipt receipt) : base(null)
		{
			Receipt = receipt;
		}

		public Receipt Receipt { get; set; }
	}

	/// <summary>
	/// The client is done with these receipts.
	/// </summary>
	public class DeleteReceiptEventArgs : BaseEventArgs
	{
		public DeleteReceiptEventArgs(List<Receipt> receipts) : base(null)
		{
			Receipts = receipts ?? new List<Receipt>();
		}

		public List<Receipt> Receipts { get; private set; }
	}

	/// <summary>
	/// Stop the work of these receipts.
	/// </summary>
	public class CancelRequestEvent : BaseEventArgs
	{
		public CancelRequestEvent(List<Receipt> receipts) : base(null)
		{
			Receipts = receipts ?? new List<Receipt>();
		}

		public List<Receipt> Receipts { get; private set; }
	}

	/// <summary>
	/// A message for the message handler about receipts: give their current copies, or let
	/// them go.
	/// </summary>
	public class ConsumerMessageEventArgs : BaseEventArgs
	{
		public ConsumerMessageEventArgs(List<Receipt> receipts, MessageAction action) : base(null)
		{
			Receipts = receipts ?? new List<Receipt>();
			Action = action;
		}

		public List<Receipt> Receipts { get; set; }

		public MessageAction Action { get; private set; }
	}

	/// <summary>
	/// A message a task or plug-in posts about its transaction.
	/// </summary>
	public class ProviderMessageEventArgs : BaseEventArgs
	{
		public ProviderMessageEventArgs(TransactionMessage message) : base(null)
		{
			Message = message;
		}

		public TransactionMessage Message { get; private set; }
	}

	public class ProviderMessageListEventArgs : BaseEventArgs
	{
		public ProviderMessageListEventArgs(List<ITransactionMessage> messages) : base(null)
		{
			Messages = messages ?? new List<ITransactionMessage>();
		}

		public List<ITransactionMessage> Messages { get; private set; }
	}

	/// <summary>
	/// New progress of a transaction.
	/// </summary>
	public class ProviderProgressEventArgs : BaseEventArgs
	{
		public ProviderProgressEventArgs(IProgressReport report) : base(null)
		{
			Report = report;
		}

		public IProgressReport Report { get; private set; }
	}

	/// <summary>
	/// These import receipts are done; the controller may start the next msi or App-V import.
	/// </summary>
	public class ImportReceiptCompletedEventArgs : BaseEventArgs
	{
		public ImportReceiptCompletedEventArgs(IFNConnectionInfo connectionInfo, List<IReceipt> items) : base(connectionInfo)
		{
			Items = items ?? new List<IReceipt>();
		}

		public List<IReceipt> Items { get; private set; }
	}
}
