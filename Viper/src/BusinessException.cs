using System;
using System.Security.Permissions;

namespace Viper
{
    /// <summary>
    /// A more informative BusinessException.
    /// </summary>
    public class BusinessException : Exception
    {
        /// <summary>
        /// The developer message is kept apart from Message, which carries the text meant for
        /// users.
        /// </summary>
        private string _devMessage = string.Empty;
        /// <summary>
        /// A constructor. Methods directly calling and catching exceptions
        /// should use this constructor.
        /// </summary>
        /// <param name="devMessage">The exception message for developers.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="userMessage">The exception message for users (non-devs).</param>
        public BusinessException(string devMessage, Exception innerException, string userMessage) : base(userMessage, innerException)
        {
            _devMessage = devMessage;
        }

        /// <summary>
        /// Placeholder for emailing the developers with the exception details.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool EmailToDev()
        {
            // Sends nothing; it only reports success.
            return true;
        }

        /// <summary>
        /// Accessor for the developer portion of the Exception message.
        /// </summary>
        public string _DevMessage
        {
            get { return _devMessage; }
            set { _devMessage = value; }
        }
    }
}
