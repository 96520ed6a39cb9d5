using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.UI
{
    /// <summary>
    /// Activity history service extension methods.
    /// </summary>
    public static class IActivityHistoryPresenterServiceExtensions
    {
        /// <summary>
        /// Show the service's session and files swap activities to the user in a modal window, and
        /// returns an object which can be used to close the modal window.
        /// </summary>
        /// <param name="service">Service to use to show the activity log.</param>
        /// <param name="processName">Name of the activity operation. Might be a human readable description, though it is not guaranteed to be.</param>
        /// <param name="activityHistory">Activity log history.</param>
        public static IActivityHistoryDialog Show ( this IActivityHistoryPresenterService service, string processName, IEnumerable<ProcessActivity> activityHistory )
        {
            // Every activity log opened through this overload uses the settings icon. Call the
            // underlying Show directly to use a different icon.
            return service.Show( ( IconID ) "SettingsIconGeometry", processName, activityHistory );
        }
    }
}
