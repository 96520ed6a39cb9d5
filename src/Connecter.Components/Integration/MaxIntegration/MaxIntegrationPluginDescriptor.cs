/*
 * Describes the Max integration plugin to the host: the display name shown to users, a fixed
 * ordering priority of 80, and the log files it exposes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.IO;
using Connecter.Extensibility.Integration;

namespace Connecter.Components.Integration.MaxIntegration
{
	[Export(typeof(IIntegrationPluginDescriptor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class MaxIntegrationPluginDescriptor : IIntegrationPluginDescriptor
	{
		public string DisplayName { get { return "3ds Max"; } }

		public double DisplayOrderingPriority { get { return 80; } }

		public IEnumerable<FilePath> Logs
		{
			get
			{
				// Yields no logs while the script log path is unset or empty, otherwise exactly
				// that one file.
				return MaxIntegrationSettings.ConnecterScriptLogFilePath.IsNullOrEmpty() ? Enumerable.Empty<FilePath>() : new[] { MaxIntegrationSettings.ConnecterScriptLogFilePath };
			}
		}
	}
}
