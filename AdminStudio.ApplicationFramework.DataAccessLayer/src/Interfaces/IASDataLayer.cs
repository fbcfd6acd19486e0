/*
 * Declares overloads that run work through the data layer plainly, in a transaction or in a nested
 * transaction, taking either one function or a list of them.
 */
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces
{
    public interface IASDataLayer
    {
        bool ExecuteInTransaction(GenericFunctionReturnsValueType<bool> function);

        bool ExecuteInTransaction(System.Collections.Generic.List<GenericFunctionReturnsValueType<bool>> functions);

        bool Execute(GenericFunctionReturnsValueType<bool> function);

        bool Execute(System.Collections.Generic.List<GenericFunctionReturnsValueType<bool>> functions);

        bool ExecuteInNestedTransaction(GenericFunctionReturnsValueType<bool> function);

        T Execute<T>(GenericFunctionReturnsValueType<T> function) where T : struct;

        /// <summary>
        /// expectedValue defaults to default(T), so leaving it out passes false for bool or 0 for
        /// int; the struct constraint rules out reference types as T.
        /// </summary>
        T ExecuteInNestedTransaction<T>(GenericFunctionReturnsValueType<T> function, T expectedValue = default(T)) where T : struct;

        T ExecuteInTransaction<T>(GenericFunctionReturnsValueType<T> function, T expectedValue = default(T)) where T : struct;
    }
}
