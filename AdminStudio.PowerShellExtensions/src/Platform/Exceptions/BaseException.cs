using System;

namespace AdminStudio.Platform.Exceptions
{
    /// <summary>
    /// Exception the cmdlets wrap in their error records (RaiseErrorAndStop, the configuration
    /// cmdlets). It carries only the message.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }
    }
}
