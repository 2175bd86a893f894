using System;

namespace Shared.Auth.Exceptions
{
    /// <summary>
    /// A file is not what it claims to be: it does not read as the expected type, or its hash
    /// does not match.
    /// </summary>
    [Serializable]
    public class NotAuthenticException : Exception
    {
        public NotAuthenticException()
            : base("The file is not authentic.")
        {
        }

        public NotAuthenticException(string message)
            : base(message)
        {
        }

        public NotAuthenticException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
