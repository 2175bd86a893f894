using System;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// This class contains the access data that a service requires
    /// </summary>
    /// <remarks>
    /// Currently username and password are covered by this class.
    /// </remarks>
    public class ServiceAccessArgs : EventArgs
    {
        /// <summary>
        /// Specifies whether a username for the user database is required or not
        /// </summary>
        public bool UsernameRequired
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies whether a password for the user database is required or not
        /// </summary>
        public bool PasswordRequired
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the username 
        /// </summary>
        public string Username
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// The requirement flags are fixed when created, and only the credentials are meant to be
        /// set by the receiver.
        /// </summary>
        internal ServiceAccessArgs(bool bUsernameRequired, bool bPasswordRequired)
        {
            UsernameRequired = bUsernameRequired;
            PasswordRequired = bPasswordRequired;
        }
    }
}
