/*
 * Advertises the Rhino integration to MEF as one shared IIntegrationPluginDescriptor, reporting
 * its display name from RhinoIntegrationSettings, a fixed ordering priority of 110 and no log
 * files.
 */
using Connecter.Extensibility.Integration;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.IO;

namespace Connecter.Model.Components.Rhino
{
    [Export(typeof(IIntegrationPluginDescriptor)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class RhinoIntegrationPluginDescriptor : IIntegrationPluginDescriptor
    {
        public string DisplayName => RhinoIntegrationSettings.IntegrationDisplayName;

        public double DisplayOrderingPriority => 110;

        public IEnumerable<FilePath> Logs { get { return Enumerable.Empty<FilePath>(); } }
    }
}
