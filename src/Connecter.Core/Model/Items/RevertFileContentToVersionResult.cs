/*
 * Holds the outcome of reverting an item's file content to a version, pairing the item's Guid with
 * a status. The constructor is private, so callers create instances only through the static
 * factories, and each factory fixes one status. ItemGuid and Status are set once in the
 * constructor. The three flags are computed from Status on every read.
 */
using System;

namespace Connecter.Model.Items
{
    public class RevertFileContentToVersionResult : IVersionControlActionResult
    {
        public static RevertFileContentToVersionResult Successful(Guid itemGuid)
        {
            return new RevertFileContentToVersionResult(itemGuid, RevertFileContentToVersionStatus.Successful);
        }
        public static RevertFileContentToVersionResult Cancelled(Guid itemGuid)
        {
            return new RevertFileContentToVersionResult(itemGuid, RevertFileContentToVersionStatus.Cancelled);
        }
        public static RevertFileContentToVersionResult Failed(Guid itemGuid)
        {
            return new RevertFileContentToVersionResult(itemGuid, RevertFileContentToVersionStatus.FailedWithUnexpectedError);
        }
        public static RevertFileContentToVersionResult WithMissingContent(Guid itemGuid)
        {
            return new RevertFileContentToVersionResult(itemGuid, RevertFileContentToVersionStatus.ContentNotFound);
        }
        public static RevertFileContentToVersionResult ContentIsAlreadyLatestVersion(Guid itemGuid)
        {
            return new RevertFileContentToVersionResult(itemGuid, RevertFileContentToVersionStatus.ContentIsSameAsVersion);
        }

        public Guid ItemGuid { get; private set; }
        public RevertFileContentToVersionStatus Status { get; private set; }

        public bool IsSuccessful => Status == RevertFileContentToVersionStatus.Successful;
        /// <summary>
        /// This is true for every status other than Successful and Cancelled. For example,
        /// WithMissingContent gives ContentNotFound and ContentIsAlreadyLatestVersion gives
        /// ContentIsSameAsVersion, so both make HasFailed true and IsSuccessful false.
        /// </summary>
        public bool HasFailed => !IsSuccessful && !IsCancelled; 
        public bool IsCancelled => Status == RevertFileContentToVersionStatus.Cancelled;

        private RevertFileContentToVersionResult(Guid itemGuid, RevertFileContentToVersionStatus status)
        {
            ItemGuid = itemGuid;
            Status = status;
        }
    }
}
