namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Life of a receipt. The order matters: callers compare states with &lt; and &gt;, and a
	/// state only moves forward. Every name in use is listed; New and Pending, and Started and
	/// Running, are the names different parts give to the waiting and the working state.
	/// </summary>
	public enum TransactionState
	{
		New = 0,
		Pending,
		Started,
		Running,
		Succeeded,
		Completed,
		CompletedAsNoOp,
		Cancelled,
		Aborted,
		Failed,
		Error
	}

	public static class TransactionStateExtensions
	{
		/// <summary>
		/// True while the job has not reached a final state.
		/// </summary>
		public static bool PendingState(this TransactionState state)
		{
			return state <= TransactionState.Running;
		}
	}
}
