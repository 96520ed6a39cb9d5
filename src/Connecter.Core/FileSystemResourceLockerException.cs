/*
 * FileSystemResourceLocker throws this exception when lock files cannot be created, the directory
 * is missing, an open fails or the timeout passes. The underlying exception is kept as the inner
 * exception.
 */
using System;

using System.Runtime.Serialization;

namespace Connecter
{
	[Serializable]
	public class FileSystemResourceLockerException : Exception
	{
		public FileSystemResourceLockerException() { }
		public FileSystemResourceLockerException(string message) : base(message) { }
		public FileSystemResourceLockerException(string message, Exception inner) : base(message, inner) { }
		protected FileSystemResourceLockerException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
