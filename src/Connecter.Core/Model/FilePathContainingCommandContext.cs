/*
 * Command context that carries one file path; the string constructor converts through ToFilePath
 * and forwards to the FilePath constructor.
 */
using Connecter.IO;

namespace Connecter.Model
{
	public class FilePathContainingCommandContext : IFilePathContainigCommandContext
	{
		public FilePath FilePath { get; private set; }

		public FilePathContainingCommandContext(string fileFullPath)
			: this(fileFullPath.ToFilePath())
		{
		}

		public FilePathContainingCommandContext(FilePath filePath)
		{
			this.FilePath = filePath;
		}
	}
}
