using System;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Exceptions thrown by this module should never be handled by the consuming application.
    /// </summary>
    public class AdminStudioPollException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the AdminStudioPollException class
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner Exception</param>
        public AdminStudioPollException(string message, System.Exception innerException) : base(message, innerException)
        { }
    }
}
