/*
 * Holds the outcome of rolling back to a version as a status. Version holds the VersionEntity only
 * when the Successful factory was used and is null for Cancelled and Failed. HasFailed is true for
 * any status other than Successful and Cancelled.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class RollbackToVersionResult : IVersionControlActionResult
    {
        public static RollbackToVersionResult Successful(VersionEntity version)
        {
            return new RollbackToVersionResult(version, RollbackToVersionStatus.Successful);
        }
        public static RollbackToVersionResult Cancelled()
        {
            return new RollbackToVersionResult(null, RollbackToVersionStatus.Cancelled);
        }
        /// <summary>
        /// The caller picks the status, and the flags follow that status rather than the factory's
        /// name.
        /// </summary>
        public static RollbackToVersionResult Failed(RollbackToVersionStatus status)
        {
            return new RollbackToVersionResult(null, status);
        }

        public VersionEntity Version { get; private set; }
        public RollbackToVersionStatus Status { get; private set; }

        public bool IsSuccessful => Status == RollbackToVersionStatus.Successful;
        public bool HasFailed => !IsSuccessful && !IsCancelled;
        public bool IsCancelled => Status == RollbackToVersionStatus.Cancelled;

        public RollbackToVersionResult(VersionEntity version, RollbackToVersionStatus status)
        {
            Version = version;
            Status = status;
        }
    }
}
