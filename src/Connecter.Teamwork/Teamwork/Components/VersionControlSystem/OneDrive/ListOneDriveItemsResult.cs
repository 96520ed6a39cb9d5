/*
 * Holds the outcome of listing a OneDrive folder: a status plus its items. Instances come only
 * from the shared FolderNotFound value or the Successful factory, because the constructor is
 * private.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    class ListOneDriveItemsResult
    {
        /// <summary>
        /// A single shared instance whose Items is an empty sequence rather than null, so callers
        /// can enumerate Items without a null check.
        /// </summary>
        public static readonly ListOneDriveItemsResult FolderNotFound =
            new ListOneDriveItemsResult(ListOneDriveItemsStatus.FolderNotFound, Enumerable.Empty<DriveItemInfo>());

        public static ListOneDriveItemsResult Successful(IEnumerable<DriveItemInfo> items)
        {
            return new ListOneDriveItemsResult(ListOneDriveItemsStatus.Successfull, items);
        }

        public ListOneDriveItemsStatus Status { get; private set; }
        public IEnumerable<DriveItemInfo> Items { get; private set; }

        private ListOneDriveItemsResult(ListOneDriveItemsStatus status, IEnumerable<DriveItemInfo> items)
        {
            Status = status;
            Items = items;
        }
    }
}
