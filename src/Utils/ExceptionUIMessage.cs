using System;

namespace Utils
{
    /// <summary>
    /// An exception that keeps, beside its message, the text shown to the user.
    /// </summary>
    public class ExceptionUIMessage : Exception
    {
        /// <summary>
        /// The text for the user
        /// </summary>
        public string UIMessage;

        public ExceptionUIMessage(string message, string uiMessage, Exception inner)
            : base(message, inner)
        {
            UIMessage = uiMessage;
        }
    }
}
