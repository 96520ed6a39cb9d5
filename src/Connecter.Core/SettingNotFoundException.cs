using System;
using System.Runtime.Serialization;


namespace Connecter
{
    /// <summary>
    /// Used by IniSettingManager class when the requested setting is not found.
    /// </summary>
    [Serializable]
    public class SettingNotFoundException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SettingNotFoundException()
            : base()
        {
        }

        /// <summary>
        /// Custom constructor.
        /// </summary>
        /// <param name="message">Message for the error associated with the SettingNotFoundException.</param>
        public SettingNotFoundException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="message">Message for the error associated with the SettingNotFoundException.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public SettingNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor to Serialize the Exception
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected SettingNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
