/*
 * Holds the metadata of one Google Drive file or folder, as found in listing results, and compares
 * its name through the ExactMatchNoCase extension.
 */
using System;
using Connecter;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal class DriveItem
    {
        public string DriveID { get; set; }
        public string TeamDriveID { get; set; }
        public string ID { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string WebViewLink { get; set; }
        public string MimeType { get; set; }
        public string WebContentLink { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// ListDriveItemsResult.WithoutTrachedItems drops any item that has either trashed flag
        /// set.
        /// </summary>
        public bool Trashed { get; set; }
        public bool ExplicitlyTrashed { get; set; }
        public DateTime CreatedTime { get; set; }

        public bool HasName(string name)
        {
            return Name.ExactMatchNoCase(name);
        }
    }
}
