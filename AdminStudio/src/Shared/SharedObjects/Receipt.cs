using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	public interface IReceipt
	{
		Guid ReceiptID { get; }
		TransactionState State { get; }
		List<TransactionMessage> Messages { get; }
		IEnumerable<IReceipt> ChildReceipts { get; }
	}

	/// <summary>
	/// The handle of one job: the client gets it back when it asks for work, and polls with it
	/// until State is final. The job's inputs (file, group, deployment, wrap, upgrade or feed data)
	/// and its results (package id, messages, child receipts) travel on it.
	/// </summary>
	[DataContract]
	[Serializable]
	[KnownType(typeof(FNConnectionInfo))]
	[KnownType(typeof(DeploymentData))]
	[KnownType(typeof(DeploymentImportItem))]
	[KnownType(typeof(WrapData))]
	[KnownType(typeof(UpgradeData))]
	[KnownType(typeof(PackageConversionData))]
	[KnownType(typeof(ProgressReport))]
	[KnownType(typeof(DeploymentTypeConversionRequest))]
	[KnownType(typeof(AACDeploymentTypeConversionRequest))]
	public class Receipt : IReceipt
	{
		[NonSerialized]
		private CancellationTokenSource _cancelTokenSource;

		public Receipt() : this(Guid.NewGuid())
		{
		}

		public Receipt(Guid receiptID)
		{
			ReceiptID = receiptID;
			State = TransactionState.New;
			Messages = new List<TransactionMessage>();
			ChildReceipts = new List<Receipt>();
			CustomData = new Dictionary<string, string>();
		}

		/// <summary>
		/// A copy for handing out: lists and the custom data are new collections, so the caller
		/// cannot change the tracked receipt through them.
		/// </summary>
		public Receipt(Receipt source) : this(source.ReceiptID)
		{
			State = source.State;
			FileName = source.FileName;
			GroupPath = source.GroupPath;
			PackageID = source.PackageID;
			ExistingPackageId = source.ExistingPackageId;
			GenerateSoftwareTag = source.GenerateSoftwareTag;
			EnforceDuplicateDetection = source.EnforceDuplicateDetection;
			PluginGUID = source.PluginGUID;
			Connection = source.Connection;
			Progress = source.Progress;
			Release = source.Release;
			DeploymentData = source.DeploymentData;
			WrapData = source.WrapData;
			UpdatePackageData = source.UpdatePackageData;
			PackageConversionData = source.PackageConversionData;
			PackageConversionRequiredData = source.PackageConversionRequiredData;
			PackageFeedRequestData = source.PackageFeedRequestData;
			FixTransformPath = source.FixTransformPath;
			TestIDs = source.TestIDs;
			ParentReceiptID = source.ParentReceiptID;
			_parentReceipt = source._parentReceipt;
			_cancelTokenSource = source._cancelTokenSource;
			Messages.AddRange(source.Messages);
			ChildReceipts.AddRange(source.ChildReceipts.Select(x => new Receipt(x)));
			foreach (var entry in source.CustomData)
				CustomData[entry.Key] = entry.Value;
		}

		#region Identity and state

		[DataMember]
		public Guid ReceiptID { get; set; }

		/// <summary>
		/// A receipt that only holds others (a directory, or the items of one request) is never run
		/// itself: while it is New, its state follows its children's.
		/// </summary>
		[DataMember]
		public TransactionState State
		{
			get
			{
				if (_state != TransactionState.New || !HasChildren())
					return _state;
				if (ChildReceipts.Any(x => x.State.PendingState()))
					return ChildReceipts.All(x => x.State == TransactionState.New) ? TransactionState.New : TransactionState.Running;
				return ChildReceipts.Any(x => x.State > TransactionState.CompletedAsNoOp) ? TransactionState.Error : TransactionState.Succeeded;
			}
			set { _state = value; }
		}

		private TransactionState _state;

		[DataMember]
		public List<TransactionMessage> Messages { get; set; }

		[DataMember]
		public List<Receipt> ChildReceipts { get; set; }

		IEnumerable<IReceipt> IReceipt.ChildReceipts
		{
			get { return ChildReceipts; }
		}

		/// <summary>
		/// Id of the receipt this one was made under; empty for a top-level receipt.
		/// </summary>
		[DataMember]
		public Guid ParentReceiptID { get; set; }

		[NonSerialized]
		private Receipt _parentReceipt;

		/// <summary>
		/// The receipt this one was made under, in the process that tracks both; null for a
		/// top-level receipt. It does not travel (ParentReceiptID does).
		/// </summary>
		[IgnoreDataMember]
		public Receipt ParentReceipt
		{
			get { return _parentReceipt; }
			set
			{
				_parentReceipt = value;
				ParentReceiptID = value == null ? Guid.Empty : value.ReceiptID;
			}
		}

		/// <summary>
		/// Set once the client has let the receipt go; it is dropped when it is no longer pending.
		/// </summary>
		[DataMember]
		public bool Release { get; set; }

		[DataMember]
		public ProgressReport Progress { get; set; }

		/// <summary>
		/// Made on first use; it does not travel to the client.
		/// </summary>
		public CancellationTokenSource CancelTokenSource
		{
			get
			{
				if (_cancelTokenSource == null)
					_cancelTokenSource = new CancellationTokenSource();
				return _cancelTokenSource;
			}
			set { _cancelTokenSource = value; }
		}

		#endregion

		#region Job data

		[DataMember]
		public FNConnectionInfo Connection { get; set; }

		[DataMember]
		public string FileName { get; set; }

		[DataMember]
		public string GroupPath { get; set; }

		[DataMember]
		public int PackageID { get; set; }

		[DataMember]
		public int ExistingPackageId { get; set; }

		[DataMember]
		public bool GenerateSoftwareTag { get; set; }

		[DataMember]
		public bool EnforceDuplicateDetection { get; set; }

		[DataMember]
		public Guid PluginGUID { get; set; }

		[DataMember]
		public Dictionary<string, string> CustomData { get; set; }

		[DataMember]
		public IDeploymentData DeploymentData { get; set; }

		[DataMember]
		public WrapData WrapData { get; set; }

		[DataMember]
		public UpgradeData UpdatePackageData { get; set; }

		[DataMember]
		public PackageConversionData PackageConversionData { get; set; }

		[DataMember]
		public DeploymentTypeConversionRequest PackageConversionRequiredData { get; set; }

		[DataMember]
		public PackageFeedRequestData PackageFeedRequestData { get; set; }

		[DataMember]
		public string FixTransformPath { get; set; }

		[DataMember]
		public string TestIDs { get; set; }

		#endregion

		#region Methods

		public Receipt ChangeState(TransactionState state)
		{
			State = state;
			return this;
		}

		/// <summary>
		/// A directory receipt stands for the files found under a folder; its children do the work.
		/// </summary>
		public bool IsDirectory()
		{
			return !string.IsNullOrEmpty(FileName) && System.IO.Directory.Exists(FileName);
		}

		public bool HasChildren()
		{
			return ChildReceipts != null && ChildReceipts.Count > 0;
		}

		public bool ChildReceiptsComplete()
		{
			return !HasChildren() || ChildReceipts.All(x => !x.State.PendingState() && x.ChildReceiptsComplete());
		}

		public Receipt MarkForRelease()
		{
			Release = true;
			return this;
		}

		/// <summary>
		/// This receipt's messages followed by those of its children, depth first.
		/// </summary>
		public List<TransactionMessage> GetAllMessages()
		{
			var all = new List<TransactionMessage>(Messages ?? new List<TransactionMessage>());
			if (ChildReceipts != null)
				ChildReceipts.ForEach(x => all.AddRange(x.GetAllMessages()));
			return all;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", ReceiptID, State);
		}

		#endregion
	}

	/// <summary>
	/// Covariant, so a receipt carrying a conversion request also reads as one carrying the
	/// request's interface.
	/// </summary>
	public interface IGenericReceipt<out T> : IReceipt
	{
		T Data { get; }
	}

	/// <summary>
	/// A receipt that carries a typed request, such as a conversion request.
	/// </summary>
	[DataContract]
	[Serializable]
	public class GenericReceipt<T> : Receipt, IGenericReceipt<T>
	{
		public GenericReceipt()
		{
		}

		public GenericReceipt(Guid receiptID) : base(receiptID)
		{
		}

		public GenericReceipt(Guid receiptID, T data) : base(receiptID)
		{
			Data = data;
		}

		[DataMember]
		public T Data { get; set; }
	}
}
