using System;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Outcome of adding a new version (or variant) to one item.
    /// </summary>
    public sealed class AddNewVersionResult : IVersionControlActionResult
    {
        public Guid ItemGuid { get; private set; }

        public AddNewVersionStatus Status { get; private set; }

        public bool IsSuccessful => Status == AddNewVersionStatus.Successful;

        public bool IsCancelled => Status == AddNewVersionStatus.Cancelled;

        public bool HasFailed => !IsSuccessful && !IsCancelled;

        public AddNewVersionResult(Guid itemGuid, AddNewVersionStatus status)
        {
            ItemGuid = itemGuid;
            Status = status;
        }

        public static AddNewVersionResult Successful(Guid itemGuid) => new AddNewVersionResult(itemGuid, AddNewVersionStatus.Successful);

        public static AddNewVersionResult Cancelled(Guid itemGuid) => new AddNewVersionResult(itemGuid, AddNewVersionStatus.Cancelled);

        public static AddNewVersionResult Failed(Guid itemGuid, AddNewVersionStatus status) => new AddNewVersionResult(itemGuid, status);
    }
}
