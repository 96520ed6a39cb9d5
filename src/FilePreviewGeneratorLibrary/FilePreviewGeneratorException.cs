using System;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Thrown in FilePreviewGenerator when an error occurs.
    /// </summary>
    public class FilePreviewGeneratorException : Exception
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public FilePreviewGeneratorException()
        {
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="msg">Message</param>
        public FilePreviewGeneratorException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="innerException">Inner exception</param>
        public FilePreviewGeneratorException(string msg, Exception innerException) :
            base(msg, innerException)
        {
        }
    }
}
