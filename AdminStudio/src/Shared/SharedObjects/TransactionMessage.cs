/*
 * A text line tied to a transaction id, with a message type and a creation time, exposed read-only
 * through the interface and settable on the data contract class so serializers can fill it.
 */
using System;
using System.Runtime.Serialization;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	public interface ITransactionMessage
	{
		string Text { get; }
		Guid TransactionID { get; }
		TransactionMessageType Type { get; }
		DateTime Time { get; }
	}

	/// <summary>
	/// One line of progress or result text attached to a receipt.
	/// </summary>
	[DataContract]
	[Serializable]
	public class TransactionMessage : ITransactionMessage
	{
		public TransactionMessage()
		{
			// Local time, not UTC; deserialization skips constructors, so a received message keeps
			// the time it was sent with.
			Time = DateTime.Now;
		}

		public TransactionMessage(string text, Guid transactionID, TransactionMessageType type) : this()
		{
			Text = text;
			TransactionID = transactionID;
			Type = type;
		}

		[DataMember]
		public string Text { get; set; }

		[DataMember]
		public Guid TransactionID { get; set; }

		[DataMember]
		public TransactionMessageType Type { get; set; }

		[DataMember]
		public DateTime Time { get; set; }

		public override string ToString()
		{
			return string.Format("{0}: {1}", Type, Text);
		}
	}
}
