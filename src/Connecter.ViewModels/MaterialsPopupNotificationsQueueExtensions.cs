using System.Collections.Generic;
using System.Linq;
using Connecter.Model;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Success popups of a materials copy or move dropped on a gallery tile (written from their
    /// caller, CompleteMaterialDropAction; the wording is the one the materials tab's paste uses).
    /// </summary>
    internal static class MaterialsPopupNotificationsQueueExtensions
    {
        public static void PushSuccessfullyCopiedMaterialsNotification(this IPopupNotificationsQueue queue, IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            string notification = "Successfully copied material";
            // The plural "s" only when more than one material was copied.
            if (matDetailsList.Count() > 1) notification += "s";
            queue.PushNotification(notification);
        }

        public static void PushSuccessfullyMovedMaterialsNotification(this IPopupNotificationsQueue queue, IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            string notification = "Successfully moved material";
            if (matDetailsList.Count() > 1) notification += "s";
            queue.PushNotification(notification);
        }
    }
}
