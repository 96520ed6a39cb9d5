/*
 * An exception type for file system event listener failures, built with no message, a message, or
 * a message plus its cause.
 */
using System;

namespace Connecter.IO
{
    [Serializable]
    public class FileSystemEventListenerException : Exception
    {
        public FileSystemEventListenerException()
        {
        }

        public FileSystemEventListenerException(string message)
            : base(message)
        {
            
        }

        /// <summary>
        /// The inner exception becomes InnerException, keeping the original failure.
        /// </summary>
        public FileSystemEventListenerException(string message, Exception inner)
            : base(message, inner)
        {
            
        }
    }
}
