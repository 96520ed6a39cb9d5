/*
 * Holds one page of a Drive listing: its items, the token for the next page and the
 * incomplete-search flag. It can also return a copy of the page with trashed items filtered out.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal class ListDriveItemsResult
    {
        public static ListDriveItemsResult Empty()
        {
            // Files is an empty array rather than null, so callers can enumerate it without a
            // check.
            return new ListDriveItemsResult() { Files = new DriveItem[] { } };
        }
        public string NextPageToken { get; set; }
        public bool IncompleteSearch { get; set; }
        public DriveItem[] Files { get; set; }
        
        /// <summary>
        /// Files must not be null. If nothing is trashed, the same instance is returned; otherwise
        /// a new result keeps the paging token and flag, with only the items that have neither
        /// trashed flag set.
        /// </summary>
        public ListDriveItemsResult WithoutTrachedItems()
        {
            if (Files.Any(f => f.Trashed || f.ExplicitlyTrashed))
            {
                return new ListDriveItemsResult()
                {
                    Files = Files.Where(f => !f.Trashed && !f.ExplicitlyTrashed).ToArray(),
                    NextPageToken = NextPageToken,
                    IncompleteSearch = IncompleteSearch
                };
            }

            return this;
        }
    }
}
