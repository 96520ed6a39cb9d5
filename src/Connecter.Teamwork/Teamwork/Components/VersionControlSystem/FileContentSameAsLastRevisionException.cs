/*
 * Distinct exception type that carries only a message and an optional inner exception, so callers
 * can handle this case by its type. The protected SerializationInfo constructor pairs with
 * [Serializable] so the exception can be serialized and restored.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    [Serializable]
    public class FileContentSameAsLastRevisionException : Exception
    {
        public FileContentSameAsLastRevisionException()
        {
        }

        public FileContentSameAsLastRevisionException(string message) : base(message)
        {
        }

        public FileContentSameAsLastRevisionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FileContentSameAsLastRevisionException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
