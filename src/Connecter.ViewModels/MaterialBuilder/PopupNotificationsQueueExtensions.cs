/*
 * Extension methods that push the material builder's warnings and errors onto a popup notification
 * queue, each with the same icon key. The material-load error takes its detail text from the
 * result's Status, so callers pass only the result.
 */
using Connecter.Components.ModelsVisualizer;


namespace Connecter.ViewModels.MaterialBuilder
{
    static class PopupNotificationsQueueExtensions
    {
        private const string IconID = "MessageDialogWarningIconGeometry";

        public static void PushInvalidSelectionError(this IPopupNotificationsQueue queue)
        {
            queue.PushNotificationWithIcon("Invalid selection!", IconID);
        }

        public static void PushNotPBRTexturesFound(this IPopupNotificationsQueue queue)
        {
            // This one uses PushNotification with a second line suggesting adding images per
            // channel, rather than PushNotificationWithIcon.
            queue.PushNotification("No PBR textures found!", "Try adding images one by one in the respective texture channels", IconID);
        }

        public static void PushErrorWhileLoadingTexture(this IPopupNotificationsQueue queue)
        {
            queue.PushNotificationWithIcon("Invalid texture", IconID);
        }

        public static void PushSomeImagesHaveBeenIgnoredWarning(this IPopupNotificationsQueue queue)
        {
            queue.PushNotificationWithIcon("Some images have been ignored!", IconID);
        }

        public static void PushErrorWhileLoadingPBRMaterial(this IPopupNotificationsQueue queue, LoadPbrMaterialFromSourceResult result)
        {
            var message = GetErrorMessage(result);
            queue.PushNotificationWithIcon("Error while loading PBR Material", message, IconID);
        }

        /// <summary>
        /// MissingMaps, MaterialNotFound and WorkflowNotRecognized get specific text; any other
        /// status, including a successful one, falls back to the generic unknown-error message.
        /// </summary>
        private static string GetErrorMessage(LoadPbrMaterialFromSourceResult result)
        {
            switch (result.Status)
            {
                case PbrMaterialLoadStatus.MissingMaps:
                    return "This file has missing maps";
                case PbrMaterialLoadStatus.MaterialNotFound:
                    return "No materials found";
                case PbrMaterialLoadStatus.WorkflowNotRecognized:
                    return "Cannot determine workflow tye for this material";
                default:
                    return "Unknown error occurred while loading material";
            }
        }
    }
}
