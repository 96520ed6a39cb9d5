/*
 * Supplies the content of a what's-new display: a version number, a link constant, and a list of
 * headline entries that can each carry description lines. CreateEntries builds a new list on every
 * call, so a caller can change its copy without affecting anyone else. Each entry here passes a
 * single description line.
 */
using System.Collections.Generic;

namespace Connecter.WhatsNew
{
    public static class WhatsNewSettings
    {
        public const int WhatsNewVersion = 46;
        public const string LearnMoreUrl = "https://blog.product.example/previews-panel-max-materials";

        public static List<WhatsNewEntry> CreateEntries()
        {
            return new List<WhatsNewEntry>()
            {
                new WhatsNewEntry("INTRODUCING PREVIEWS PANEL",
                                  "Explore asset thumbnails, previews, textures, interactive views, and even materials in one place."),
                new WhatsNewEntry("3DS MAX MATERIAL LIBRARIES INSIDE CONNECTER",
                                  "View and manage .mat assets without opening Max. Use convenient drag & drop to load or replace materials in your scenes."),
                new WhatsNewEntry("3DS MAX INTEGRATION LIVE LINK, BUG FIXES, AND UI IMPROVEMENTS",
                                  "Setup a dedicated instance of 3ds Max that allows you to preview material libraries."),
                new WhatsNewEntry("REFRESH FOLDER BUTTON", 
                                  "Highly anticipated option to reload the content of a folder without leaving it.")
            };
        }
    }

    public sealed class WhatsNewEntry
    {
        public string Text { get; private set; }
        public IReadOnlyList<string> Descriptions { get; private set; }

        /// <summary>
        /// The single-argument form gives an empty description list rather than null.
        /// </summary>
        public WhatsNewEntry(string text)
            : this(text, new string[0])
        {
        }

        /// <summary>
        /// The params array is stored as given, so a caller that passes its own array shares it. An
        /// explicit null is kept as null.
        /// </summary>
        public WhatsNewEntry(string text, params string[] descriptions)
        {
            Text = text;
            Descriptions = descriptions;
        }
    }
}
