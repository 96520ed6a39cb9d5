/*
 * Result of InterUserMessageSerializer.Deserialize. It holds either the caught exception or the
 * parsed message, and it is built only through the Failed and Successful factories because the
 * constructor is private.
 */
using System;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    class DeserializeInterUserAppMessageResult
    {
        private DeserializeInterUserAppMessageResult() { }

        public static DeserializeInterUserAppMessageResult Failed(Exception ex)
        {
            return new DeserializeInterUserAppMessageResult { Exception = ex };
        }

        public static DeserializeInterUserAppMessageResult Successful(InterUserMessage message)
        {
            return new DeserializeInterUserAppMessageResult { Message = message};
        }

        /// <summary>
        /// Each flag checks only its own property, so a Successful result created with a null
        /// message reports neither failed nor successful.
        /// </summary>
        public bool HasFailed => Exception != null;
        public bool IsSuccessful => Message != null;

        public InterUserMessage Message { get; private set; }
        public Exception Exception { get; private set; }
    }
}
