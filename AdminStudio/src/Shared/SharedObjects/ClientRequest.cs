using System;
using System.Runtime.Serialization;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	public interface IClientRequest
	{
		Receipt Receipt { get; set; }

		void Initialize();
	}

	/// <summary>
	/// What a client gets back when it asks for a long job: the receipt to poll.
	/// </summary>
	[DataContract]
	[Serializable]
	[KnownType(typeof(Receipt))]
	public class ClientRequest : IClientRequest
	{
		public ClientRequest()
		{
		}

		public ClientRequest(Receipt receipt)
		{
			Receipt = receipt;
		}

		[DataMember]
		public Receipt Receipt { get; set; }

		/// <summary>
		/// Makes sure the request has a receipt to hand back; a receipt it already has keeps its
		/// state.
		/// </summary>
		public virtual void Initialize()
		{
			if (Receipt == null)
				Receipt = new Receipt();
		}

		public override string ToString()
		{
			return Receipt == null ? base.ToString() : Receipt.ToString();
		}
	}
}
