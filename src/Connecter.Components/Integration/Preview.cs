/*
 * Stores a preview's location as a full path string and rebuilds FilePath and DirectoryPath from
 * it on every access.
 */
using Connecter.IO;

namespace Connecter.Components.Integration
{
	public class Preview
	{
		public string FullPath { get; set; }
		public FilePath FilePath { get { return FilePath.Create(FullPath); } }
		public DirectoryPath DirectoryPath { get { return FilePath.DirectoryPath; } }
	}
}
