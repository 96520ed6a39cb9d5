/*
 * Represents the outcome of downloading file content. The result is either a file path where the
 * content was placed, or the shared WithMissingContent instance, whose null path makes
 * MissingContent true.
 */
using Newtonsoft.Json;
using Connecter.IO;
using Connecter.Services;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class DownloadFileContentResult
	{
		public static readonly DownloadFileContentResult WithMissingContent = new DownloadFileContentResult( null );

		public static DownloadFileContentResult Successfull( FilePath filePath )
		{
			return new DownloadFileContentResult( filePath );
		}

		public FilePath FilePath { get; private set; }

		public bool MissingContent { get { return FilePath == null; } }

		private DownloadFileContentResult( FilePath filePath )
		{
			FilePath = filePath;
		}
	}
}
