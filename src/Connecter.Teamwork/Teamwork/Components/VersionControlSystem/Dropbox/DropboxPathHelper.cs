/*
 * Converts between a bare Dropbox id and its "id:"-prefixed path form, so "abc" becomes "id:abc"
 * and back again.
 */
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    internal static class DropboxPathHelper
    {
        public static string BuildIdPath(string id)
        {
            return string.Format("id:{0}", id);
        }

        public static string ExtractIdFromIdPath(string idPath)
        {
            return idPath.Replace("id:", string.Empty).Trim();
        }
    }
}
