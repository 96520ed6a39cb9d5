/*
 * Describes the Cinema4D integration to the host as a shared export, giving its display name,
 * ordering priority and log files. Each read of Logs creates a new Cinema4DLogsLocator on the
 * injected file system and runs a fresh search.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility.Integration;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D
{
	[Export(typeof(IIntegrationPluginDescriptor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class Cinema4DIntegrationPluginDescriptor : IIntegrationPluginDescriptor
	{
		private readonly IFileSystem mFileSystem;

		#region Implementation of IIntegrationPluginDescriptor

		public string DisplayName
		{ get { return "Cinema4D"; } }

		/// <summary>
		/// The float literal widens to double; 90 is exactly representable, so no precision is
		/// lost.
		/// </summary>
		public double DisplayOrderingPriority
		{ get { return 90.0f; } }

		public IEnumerable<FilePath> Logs
		{
		    get
		    {
				var logLocator = new Cinema4DLogsLocator(mFileSystem);
				var findLogsResult = logLocator.Locate();
				if(findLogsResult.IsSuccessful)
					return findLogsResult.LogFilePaths;
                // A failed search yields an empty sequence rather than null, so callers can
                // enumerate without checks.
                return Enumerable.Empty<FilePath>();
		    }
		}

		#endregion

		[ImportingConstructor]
		public Cinema4DIntegrationPluginDescriptor(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}
	}
}
