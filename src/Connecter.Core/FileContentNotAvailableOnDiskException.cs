namespace Connecter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Runtime.Serialization;


    using System.Collections.Immutable;

    /// <summary>
    /// Derives from UserException, so handlers for that type also catch a missing local file.
    /// </summary>
    public class FileContentNotAvailableOnDiskException : UserException
    {
        public FileContentNotAvailableOnDiskException()
        { }
        public FileContentNotAvailableOnDiskException(string message) : base(message) { }

        public FileContentNotAvailableOnDiskException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Passes stored state to UserException when the instance is deserialized.
        /// </summary>
        protected FileContentNotAvailableOnDiskException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
