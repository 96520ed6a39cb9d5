/*
 * Extends the base content location with a stored file's ID, path, revision and content hash.
 */
using Newtonsoft.Json;
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
	internal class DropboxFileContentLocation : FileContentLocation
	{
		public string FileID { get; set; }

		public string FilePath { get; set; }

		public string Revision { get; set; }

		public string ContentHash { get; set; }
	}
}
