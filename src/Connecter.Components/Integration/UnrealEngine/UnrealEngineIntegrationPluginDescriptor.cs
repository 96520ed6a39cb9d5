/*
 * Describes the Unreal Engine integration to the host: its display name comes from
 * UnrealEngineIntegrationSettings, its ordering priority matches the component's 135, and it
 * reports no log files.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
    [Export(typeof(IIntegrationPluginDescriptor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class UnrealEngineIntegrationPluginDescriptor : IIntegrationPluginDescriptor
    {
        public string DisplayName => UnrealEngineIntegrationSettings.IntegrationDisplayName;

        public double DisplayOrderingPriority => 135;

        public IEnumerable<FilePath> Logs => Enumerable.Empty<FilePath>();
    }
}
