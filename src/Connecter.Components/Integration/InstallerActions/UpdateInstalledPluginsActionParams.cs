/*
 * Carries the inputs for updating installed plugins: each installation paired with its new plugin
 * data, plus one set of extraction options for the whole batch.
 */
using System.Collections.Generic;

namespace Connecter.Components.Integration.InstallerActions
{
	internal class UpdateInstalledPluginsActionParams
	{
		public IEnumerable<PluginUpdateData> Installations { get; private set; }
		public PluginExtractionOptions ExtractionOptions { get; private set; }

		public UpdateInstalledPluginsActionParams(IEnumerable<PluginUpdateData> installations, PluginExtractionOptions extractionOptions)
		{
			Installations = installations;
			ExtractionOptions = extractionOptions;
		}
	}
}
