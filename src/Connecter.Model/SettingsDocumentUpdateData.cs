/*
 * Pairs the element holding a settings document's version number with its candidate updates.
 * UpdateSettingsFile parses that version and rewrites it after applying newer updates.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Connecter.Model
{
    sealed class SettingsDocumentUpdateData
    {
        public XElement VersionNode { get; private set; }
        public IEnumerable<ISettingsDocumentUpdate> Updates { get; private set; }

        public SettingsDocumentUpdateData(XElement versionNode, IEnumerable<ISettingsDocumentUpdate> updates)
        {
            VersionNode = versionNode;
            Updates = updates;
        }
    }
}
