/*
 * Builds the text of a Google Drive search query from an optional name, an optional parent folder
 * id and an item type. ToString escapes each value and joins the set conditions with " and ".
 * Unset conditions are left out, so a query with nothing set yields an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Connecter;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    /// <summary>
    /// All is zero, so it is the enum's default value and adds no mimeType condition.
    /// </summary>
    enum GoogleDriveSearchQueryItemType
    {
        Folders = 1,
        Files = 2,
        All = 0
    }

    internal class GoogleDriveSearchQuery
    {
        public static GoogleDriveSearchQuery ForFolders()
        {
            return new GoogleDriveSearchQuery() { ItemType = GoogleDriveSearchQueryItemType.Folders };
        }

        public string FileName { get; set; }
        public string FolderID { get; set; }
        public bool SearchFolderOnly { get; set; }
        public GoogleDriveSearchQueryItemType ItemType { get; set; }

        public GoogleDriveSearchQuery()
            : this(GoogleDriveSearchQueryItemType.All)
        {

        }

        public GoogleDriveSearchQuery(GoogleDriveSearchQueryItemType itemType)
        {
            ItemType = itemType;
        }

        /// <summary>
        /// Only called when ItemType is not All, so the exception is reached only for a value
        /// outside the declared members.
        /// </summary>
        string GetItemMimeType()
        {
            switch (ItemType)
            {
                case GoogleDriveSearchQueryItemType.Files:
                    return "application/vnd.google-apps.file";
                case GoogleDriveSearchQueryItemType.Folders:
                    return "application/vnd.google-apps.folder";
                default:
                    throw new NotSupportedException("Item type is not supported");
            }
        }

        static string EscapeQueryValue(string value)
        {
            if (value == null)
                return value;

            // Backslashes are doubled before quotes are escaped; the reverse order would double
            // the backslash just added, so O'Brien must become O\'Brien and not O\\'Brien.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        string GetInQueryPart(string name, string value)
        {
            return string.Format("'{0}' in {1} and ", EscapeQueryValue(value), name);
        }

        string GetEqualsQueryPart(string name, string value)
        {
            return string.Format("{0} = '{1}' and ", name, EscapeQueryValue(value));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // With FileName "a.txt", FolderID "F1" and Folders, the result is "name = 'a.txt' and
            // 'F1' in parents and mimeType = 'application/vnd.google-apps.folder'".
            if (FileName.IsNotNullOrEmpty())
                sb.Append(GetEqualsQueryPart("name", FileName));

            if (FolderID.IsNotNullOrEmpty())
                sb.AppendFormat(GetInQueryPart("parents", FolderID));

            if(ItemType != GoogleDriveSearchQueryItemType.All)
                sb.AppendFormat(GetEqualsQueryPart("mimeType", GetItemMimeType()));

            // Every part ends with " and ", which is five characters, so removing five drops only
            // the trailing separator.
            if (sb.Length > 0)
                sb.RemoveLastChars(5);

            return sb.ToString();
        }
    }
}
