/*
 * Response body holding a client's engine version, project name and project file and content
 * paths; it is both received as a reply and read from stored session data.
 */
using Connecter.Integration;

using Connecter.IO;
using Connecter.Messaging;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class GetActiveProjectResponse
	{
		public VersionInfo EngineVersion { get; set; }

		public string ProjectName { get; set; }

		public FilePath ProjectFileFullPath { get; set; }

		public DirectoryPath ProjectContentDirectoryFullPath { get; set; }

		public GetActiveProjectResponse()
		{
			// Starts as VersionInfo.Empty, not null, until a received body sets it.
			EngineVersion = VersionInfo.Empty;
		}
	}
}
