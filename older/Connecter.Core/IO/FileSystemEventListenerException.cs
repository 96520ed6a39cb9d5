/*
 * Serializable exception type for file-system event listener failures, with the usual empty,
 * message and message-plus-inner constructors.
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

        public FileSystemEventListenerException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
