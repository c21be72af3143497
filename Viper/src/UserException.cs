using System;

namespace Viper
{
    /// <summary>
    /// An exception whose message is meant to be shown to users.
    /// </summary>
    public class UserException : Exception
    {
        /// <summary>
        /// The caption of the message box that shows the exception.
        /// </summary>
        private string _messageHeader = "Viper";

        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="userMessage">The exception message for users (non-devs).</param>
        /// <param name="innerException">The inner exception.</param>
        public UserException(string userMessage, Exception innerException) : base(userMessage, innerException)
        {
        }

        /// <summary>
        /// Accessor for the user portion of the Exception message.
        /// </summary>
        public string _UserMessage
        {
            get { return Message; }
        }

        /// <summary>
        /// Accessor for the message header.
        /// </summary>
        public string _MessageHeader
        {
            get { return _messageHeader; }
            set { _messageHeader = value; }
        }
    }
}
