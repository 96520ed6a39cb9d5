/*
 * Wraps a DirectoryPath as the target of a file-system channel.
 */
using Connecter.IO;

namespace Connecter.IPC
{
	public class FileSystemEndpoint
	{
		public DirectoryPath DirectoryPath { get; private set; }

		public FileSystemEndpoint(DirectoryPath directoryPath)
		{
			DirectoryPath = directoryPath;
		}
	}
}
