/*
 * Holds the outcome of looking up a drive item. There is one shared NotFound instance with no
 * item, or a Successful result that carries the item. The constructor and setters are private, so
 * these two are the only results that can exist.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal class GetDriveItemResult
    {
        public static readonly GetDriveItemResult NotFound = new GetDriveItemResult { Status = GetDriveItemStatus.NotFound };

        public static GetDriveItemResult Successful( DriveItem item )
        {
            return new GetDriveItemResult
                   {
                       Item       = item,
                       Status     = GetDriveItemStatus.Successful
                   };
        }

        public DriveItem Item { get; private set; }
        /// <summary>
        /// HasFailed is true for every status other than Successful, including NotFound.
        /// </summary>
        public bool HasFailed => !IsSuccessful;
        public bool IsSuccessful => Status == GetDriveItemStatus.Successful;
        public GetDriveItemStatus Status { get; private set; }

        private GetDriveItemResult()
        {
        }
    }
}
