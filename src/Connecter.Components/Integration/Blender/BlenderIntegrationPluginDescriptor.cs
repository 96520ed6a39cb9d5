/*
 * Describes the Blender integration for plugin listings, with the name Blender, display priority
 * 100 and no log files.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration.Blender
{
  [Export(typeof(IIntegrationPluginDescriptor)),
   PartCreationPolicy(CreationPolicy.Shared)]
  class BlenderIntegrationPluginDescriptor : IIntegrationPluginDescriptor
  {
    public string DisplayName { get { return "Blender"; } }

    public double DisplayOrderingPriority { get { return 100; } }

    public IEnumerable<FilePath> Logs
    {
      // An empty sequence, so this integration lists no log files.
      get { return Enumerable.Empty<FilePath>(); }
    }
  }
}
