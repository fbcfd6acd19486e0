/*
 * Pairs a catalog construction result with a list of failed SQL commands, created once and never
 * replaced.
 */
using System.Collections.Generic;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    class SqlExecutionResult : ISqlExecutionResult
    {
        public CatalogConstructionResults ExecutionResult { get; set; }

        private readonly List<string> _failedSqlCommands = new List<string>();
        public List<string> FailedSqlCommands => _failedSqlCommands;
    }
}
