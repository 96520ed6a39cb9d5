/*
 * Holds the Value array of drive items from a list response.
 */
using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    class OneDriveListItemsApiResult
    {
        public DriveItemInfo[] Value { get; set; }
    }
}
