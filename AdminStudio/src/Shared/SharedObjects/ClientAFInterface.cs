using System;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// A client's request as the controller holds it while the work is queued and run: what is
	/// asked for, on which catalog, the request with its receipt, and the task's own data.
	/// </summary>
	public interface IClientAFInterface
	{
		RequestType RequestedAction { get; }

		IFNConnectionInfo Connection { get; }

		IClientRequest Request { get; }

		Receipt Receipt { get; }

		TransactionState State { get; set; }

		object TaskData { get; }

		Type TaskDataType { get; }

		void SetTaskData(object data);

		Receipt UpdateRequestState(TransactionState state);
	}

	/// <summary>
	/// A request to create a catalog or upgrade one.
	/// </summary>
	public interface ICatalogAFInterface : IClientAFInterface
	{
		string CatalogName { get; }

		bool IsUpgrade { get; }

		bool IsSubscriberCatalog { get; set; }

		/// <summary>
		/// Folder of the catalog scripts; empty means the product's own.
		/// </summary>
		string ScriptPath { get; }

		SoftRepData SoftRepData { get; }
	}

	/// <summary>
	/// A request whose work is described by one typed object, such as a conversion request.
	/// </summary>
	public interface IGenericAFInterface<T> : IClientAFInterface
	{
		T Data { get; }
	}
}
