/*
 * Supplies the content of the what's-new display: a version constant, a learn-more link and a list
 * of seven entries built on demand.
 */
using System.Collections.Generic;

namespace Connecter.Components.WhatsNew
{
    public static class WhatsNewSettings
    {
        /// <summary>
        /// A fixed number kept alongside the entries below; the code here does not interpret it.
        /// </summary>
        public const int WhatsNewVersion = 54;

        public const string LearnMoreUrl = "https://learn.example/connecter5";
        /// <summary>
        /// Each call builds a new list, so a caller can change its copy without affecting others.
        /// The last entry has no description, so it goes through the one-argument constructor and
        /// its Descriptions is empty.
        /// </summary>
        public static List<WhatsNewEntry> CreateEntries()
        {
            List<WhatsNewEntry> entries = new List<WhatsNewEntry>();
            entries.Add(new WhatsNewEntry("COLLABORATIVE FEEDBACK ON ASSETS AND ASSET VERSIONS", "Leave remarks, including visual ones, and collaborate on any asset without leaving your library"));
            entries.Add(new WhatsNewEntry("POWERFUL CUSTOM PROPERTIES", "Create your own meta-data fields, which you can use to filter assets quickly"));
            entries.Add(new WhatsNewEntry("NEW GENERATE CUSTOM PREVIEWS WORKFLOWS", "Select assets, pick a studio and let the 3ds Max dedicated instance do the heavy lifting"));
            entries.Add(new WhatsNewEntry("TIDY COLLECTIONS & DYNAMIC SUBSETS", "Two new features in the Productivity panel will allow you to create different kinds of shortcuts to your favourite assets"));
            entries.Add(new WhatsNewEntry("REWORKED 3DS MAX INTEGRATION", "Reworked UI, more robust features, and a lot of work under the hood for a brighter future"));
            entries.Add(new WhatsNewEntry("UPDATES ON THE STACKS, COMPARE IMAGES, SETTINGS, AND WORKSPACES", "And that’s not all - pretty much every aspect of the app has been touched."));
            entries.Add(new WhatsNewEntry("LOTS OF UI/UX IMPROVEMENTS AND MINOR BUG FIXES"));
            return entries;
        }
    }
}
