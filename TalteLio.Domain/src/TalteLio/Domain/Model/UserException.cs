using System;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A failure caused by what the user asked for, shown to the user as a notification.
    /// </summary>
    public class UserException : Exception
    {
        public UserException() { }
        public UserException(string message) : base(message) { }
        public UserException(string message, Exception innerException) : base(message, innerException) { }
    }
}
