/*
 * Inter-user messages that carry repository paths and can rewrite a stored file or directory path
 * after it changes.
 */
using System;
using Connecter.IO;
using Connecter.Serialization;
using Newtonsoft.Json;

namespace Connecter.Components.InterUserMessaging
{
	public enum ConnecterPathMessageType
	{
		None,

		SelectRepository,
		IsolateViewMessage
	}

	public interface IConnecterPathMessage : IInterUserAppMessage, IEquatable<IInterUserAppMessage>
	{
		ConnecterPathMessageType Type { get; }
		
		/// <summary>
		/// Each update returns a bool outcome for replacing the old path with the new one.
		/// </summary>
		bool UpdateFilePath(FilePath oldFilePath, FilePath newFilePath);
		bool UpdateDirectoryPath(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath);
	}
}
