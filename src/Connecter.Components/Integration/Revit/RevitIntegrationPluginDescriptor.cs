/*
 * Describes the Revit integration to the plugin host as a shared MEF export, with the fixed
 * display name "Revit", ordering priority 115 and no log files to collect.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Extensibility.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration.Revit
{
    [Export(typeof(IIntegrationPluginDescriptor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevitIntegrationPluginDescriptor : IIntegrationPluginDescriptor
    {
        public string DisplayName
        {
            get { return "Revit"; }
        }

        public double DisplayOrderingPriority
        {
            get { return 115; }
        }

        public IEnumerable<FilePath> Logs
        {
            get { return System.Linq.Enumerable.Empty<FilePath>(); }
        }
    }
}
