/*
 * Exception type with the usual set of constructors and no extra data, so callers can catch this
 * case by type alone; the protected constructor restores it from SerializationInfo for
 * [Serializable] use.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    [Serializable]
    public class FileContentNotFoundException : Exception
    {
        public FileContentNotFoundException()
        {
        }

        public FileContentNotFoundException(string message) : base(message)
        {
        }

        public FileContentNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FileContentNotFoundException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
