namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Life of a receipt. The order matters: callers compare states with &lt; and &gt;, and a
	/// state only moves forward. Where parts give one state different names (the tasks set
	/// Started, Succeeded and Error; the status collector, the auto-import and feed loops and the
	/// cmdlets read Running, Completed and Failed), the names share one value.
	/// </summary>
	public enum TransactionState
	{
		New = 0,
		Pending,
		Running,
		Started = Running,
		Succeeded,
		Completed = Succeeded,
		CompletedAsNoOp,
		Cancelled,
		Aborted,
		Error,
		Failed = Error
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
