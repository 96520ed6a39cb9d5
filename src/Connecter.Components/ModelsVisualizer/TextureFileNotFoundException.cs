/*
 * Exception reporting a texture file that could not be found, with its full path kept in
 * FileFullPath. The serialization members save and restore that path under the key "FileFullPath".
 */
using System;
using System.Runtime.Serialization;

namespace Connecter.Components.ModelsVisualizer
{
	public class TextureFileNotFoundException : Exception
	{
		public string FileFullPath { get; private set; }

		public TextureFileNotFoundException()
		{
		}

		/// <summary>
		/// Builds the message from the path with no inner exception. Example: "a/b.png" gives
		/// "Texture file not found: a/b.png".
		/// </summary>
		public TextureFileNotFoundException(string fileFullPath)
			: this(fileFullPath, "Texture file not found: " + fileFullPath, null)
		{
		}

		public TextureFileNotFoundException(string fileFullPath, string message, Exception inner)
			: base(message, inner)
		{
			FileFullPath = fileFullPath;
		}

		protected TextureFileNotFoundException(SerializationInfo info, StreamingContext context)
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
