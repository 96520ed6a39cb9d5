/*
 * Stores a repository's directory as a plain path, an encoded path and a network flag, copied from
 * a DirectoryPath and rebuilt into one by GetDirectoryPath. The private parameterless constructor
 * serves Clone, which copies the three path fields but leaves ID at 0.
 */
using Connecter.IO;

namespace Connecter.DataAccess
{
	public class RepositoryEntity
	{
		public long ID { get; private set; }

		public string FullPath { get; private set; }

		public string FullPathEnc { get; private set; }

		public bool IsNetworkPath { get; private set; }

		private RepositoryEntity ()
		{
		}

		public RepositoryEntity (DirectoryPath repositoryPath)
		{
			ChangeFullPath (repositoryPath);
		}

		public void ChangeFullPath (DirectoryPath newPath)
		{
			FullPath = newPath.FullPath;
			FullPathEnc = newPath.FullPathEnc;
			IsNetworkPath = newPath.IsNetworkPath;
		}

		public DirectoryPath GetDirectoryPath ()
		{
			return Connecter.IO.DirectoryPath.Create (FullPath, FullPathEnc, IsNetworkPath);
		}

		public RepositoryEntity Clone ()
		{
			return new RepositoryEntity {
				FullPath = this.FullPath,
				FullPathEnc = this.FullPathEnc,
				IsNetworkPath = this.IsNetworkPath,
			};
		}
	}
}
