using System;
using Connecter.Model.Items;
using Connecter.Model;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal static class VersionControlActionPermissionsResolver
    {
        /// <summary>
        /// Returns the permission identifier checked before an action runs. Several actions share
        /// one identifier: Create and Upload need the same permission, and so do Download, Tag and
        /// Untag.
        /// The case labels were written for an older action-type set; each now names the type whose
        /// action carries that same identifier as its own Permissions (DownloadFileContentForVersion,
        /// AddNewVersion/AddNewVariant, RemoveVariant, RemoveFromVersionControl,
        /// UpdateFileContentToLatestVersion, RollbackToVersion), so the check before and the check
        /// inside an action agree.
        /// </summary>
        public static string GetPermissionsForActionType(VersionControlActionType type)
        {
            switch (type)
            {
                case VersionControlActionType.DownloadVersionForReview:
                    return ItemPermissions.VersionControl.ReviewVersion;
                case VersionControlActionType.DownloadVariantForReview:
                    return ItemPermissions.VersionControl.ReviewVersion;
                case VersionControlActionType.AddNewVersion:
                    return ItemPermissions.VersionControl.AddItemVersion;
                case VersionControlActionType.RemoveFromVersionControl:
                    return ItemPermissions.VersionControl.RemoveFromVersionControl;
                case VersionControlActionType.UpdateFileContentToVersion:
                    return ItemPermissions.VersionControl.updateToLatestVersion;
                case VersionControlActionType.RollbackToVersion:
                    return ItemPermissions.VersionControl.RollbackToVersion;
                case VersionControlActionType.AddNewVariant:
                    return ItemPermissions.VersionControl.AddItemVersion;
                case VersionControlActionType.RemoveVariant:
                    return ItemPermissions.VersionControl.AddItemVersion;
                // Any action type not listed throws NotSupportedException, so adding a new action
                // type needs a case here.
                default:
                    throw new NotSupportedException("Action type is not supported");
            }
        }
    }
}
