using System.Collections.Generic;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Describes the results of a sql execution
	/// </summary>
	public interface ISqlExecutionResult
	{
		/// <summary>
		/// Success, or the reason the sql run stopped.
		/// </summary>
		CatalogConstructionResults ExecutionResult { get; }
		/// <summary>
		/// Holds each sql command that failed, in the order it was run.
		/// </summary>
		List<string> FailedSqlCommands { get; }
	}
}
