using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// DataException to use when a data error occurs.
    /// </summary>
    [Serializable]
    public class DataException : Exception
    {
        /// <summary>
        /// Kept across serialization under the "ReasonCode" entry.
        /// </summary>
        public ushort ReasonCode { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DataException() 
            : base()
        {
        }

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="message">Message for the error associated with the exception.</param>
        public DataException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="message">Message for the error associated with the exception.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public DataException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor to Serialize the Exception
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected DataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // The key must match the one written in GetObjectData. Data that lacks it makes
                // GetUInt16 throw a SerializationException.
                ReasonCode = info.GetUInt16("ReasonCode");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (info != null)
            {
                // Written as ushort so that the GetUInt16 read in the deserialization constructor
                // matches the stored type.
                info.AddValue("ReasonCode", ReasonCode);
            }
        }
    }
}
