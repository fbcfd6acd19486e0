namespace AdminStudio.ApplicationFramework.SharedObjects
{
    /// <summary>
    /// The transaction a task runs for, as BaseTask declares it (BaseTask.Transaction). No part of
    /// the product sets or reads one, so it has no members.
    /// </summary>
    public class TransactionRequest
    {
    }
}
