using System;
using Connecter.Model.Items;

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
                    return "a56b086c-7441-431c-b79a-5808971d8d99";
                case VersionControlActionType.DownloadVariantForReview:
                    return "a56b086c-7441-431c-b79a-5808971d8d99";
                case VersionControlActionType.AddNewVersion:
                    return "7d02c4cb-f58d-457c-a485-77e62332210a";
                case VersionControlActionType.RemoveFromVersionControl:
                    return "3f67eeb1-4862-4f3e-8e72-559e52017b2b";
                case VersionControlActionType.UpdateFileContentToVersion:
                    return "52c4c8a5-819c-47c8-8727-a5b39d9a2b91";
                case VersionControlActionType.RollbackToVersion:
                    return "050c7c8f-6053-406d-9c63-ec3d8257925e";
                case VersionControlActionType.AddNewVariant:
                    return "7d02c4cb-f58d-457c-a485-77e62332210a";
                case VersionControlActionType.RemoveVariant:
                    return "7d02c4cb-f58d-457c-a485-77e62332210a";
                // Any action type not listed throws NotSupportedException, so adding a new action
                // type needs a case here.
                default:
                    throw new NotSupportedException("Action type is not supported");
            }
        }
    }
}
