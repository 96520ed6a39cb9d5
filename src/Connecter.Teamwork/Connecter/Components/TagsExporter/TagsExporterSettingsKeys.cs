using System.Collections.Generic;

namespace Connecter.Components.TagsExporter
{
    /// <summary>
    /// List of settings keys for this component
    /// </summary>
    internal static class TagsExporterSettingsKeys
    {
        /// <summary>
        /// Setting name: "IsActivated"
        /// </summary>
        public const ushort IsActivated = 2;
    }
}
