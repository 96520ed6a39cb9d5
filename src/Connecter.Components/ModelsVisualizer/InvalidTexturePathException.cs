/*
 * Exception that carries the full path of a texture whose path could not be used, along with a
 * message and an inner exception. For serialization it stores and restores the path under the key
 * "FileFullPath".
 */
using System;
using System.Runtime.Serialization;

namespace Connecter.Components.ModelsVisualizer
{
	public class InvalidTexturePathException : Exception
	{
		public string FileFullPath { get; private set; }

		/// <summary>
		/// Leaves FileFullPath null.
		/// </summary>
		public InvalidTexturePathException()
		{
		}

		public InvalidTexturePathException(string fileFullPath, string message, Exception inner)
			: base(message, inner)
		{
			FileFullPath = fileFullPath;
		}

		protected InvalidTexturePathException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (info != null)
			{
				FileFullPath = info.GetString("FileFullPath");
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (info != null)
			{
				info.AddValue("FileFullPath", FileFullPath);
			}
		}
	}
}
