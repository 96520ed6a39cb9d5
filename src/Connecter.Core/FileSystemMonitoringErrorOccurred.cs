/*
 * Domain event carrying the root directory whose file system monitoring failed; the string
 * constructor converts the path through DirectoryPath.Create.
 */
using Connecter.IO;

namespace Connecter {
	public sealed class FileSystemMonitoringErrorOccurred : IDomainEvent {

		public DirectoryPath RootDirectoryPath { get; private set; }

		public FileSystemMonitoringErrorOccurred( string rootDirectoryPath ) : this( DirectoryPath.Create( rootDirectoryPath ) ) {
		}

		public FileSystemMonitoringErrorOccurred( DirectoryPath rootDirectoryPath ) {
			RootDirectoryPath = rootDirectoryPath;
		}
	}
}
