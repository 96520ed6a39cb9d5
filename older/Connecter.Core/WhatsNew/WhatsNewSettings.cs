/*
 * Supplies the "What's new" content: a version number, a link text and a fixed list of headline
 * entries, each with optional description lines. CreateEntries builds the list on every call.
 */
using System.Collections.Generic;

namespace Connecter.WhatsNew
{
    public static class WhatsNewSettings
    {
        /// <summary>
        /// A public const, so other assemblies copy this value into their own code when they
        /// compile and do not pick up a change until they are rebuilt.
        /// </summary>
        public const int WhatsNewVersion = 39;

        public const string LearnMoreUrl = "https://blog.example/release-notes-1-7";

        /// <summary>
        /// Returns a new list on each call, so a caller can change its copy without affecting later
        /// calls.
        /// </summary>
        public static List<WhatsNewEntry> CreateEntries()
        {
            return new List<WhatsNewEntry>()
            {
                new WhatsNewEntry("SUBSTANCE MATERIALS INTEGRATION", "With real-time rendered previews, interactive exploration, changeable presets and more."),
                new WhatsNewEntry("THUMBNAILS AND PREVIEWS FOR REVIT AND AUTOCAD FILES", "The .rfa, .rvt, and .dwg files are now visually represented."),
                new WhatsNewEntry("SEARCH IN TAGGED FILES", "Find files in all tags or in the ones you select."),
                new WhatsNewEntry("MINOR BUG FIXES AND PERFORMANCE IMPROVEMENTS")
            };
        }
    }

    public sealed class WhatsNewEntry
    {
        public string Text { get; private set; }
        public IReadOnlyList<string> Descriptions { get; private set; }

        /// <summary>
        /// An entry without descriptions gets an empty array rather than null, so callers can
        /// iterate Descriptions without a null check.
        /// </summary>
        public WhatsNewEntry(string text)
            : this(text, new string[0])
        {
        }

        public WhatsNewEntry(string text, params string[] descriptions)
        {
            Text = text;
            Descriptions = descriptions;
        }
    }

}
