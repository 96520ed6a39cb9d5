/*
 * Pushes progress and completion popups for loading families or family types into a project. Each
 * one takes its message from PopupNotificationMessages.Revit and carries one icon key.
 */
namespace Connecter
{
    public static class PopupQueueRevitNotificationExtensions
    {
        public static void PushLoadingFamiliesInProjectNotification(this IPopupNotificationsQueue queue, string projectName, int pathsCount)
        {
            // Goes through PushNotificationWithIcon(message, iconID), so the popup has an empty
            // short description and zero duration. The loading helpers use
            // ProgressIndicatorIconGeometry and the loaded helpers use CopyFileIconGeometry.
            queue.PushNotificationWithIcon(PopupNotificationMessages.Revit.LoadingFamilyIntoProject(projectName, pathsCount), "ProgressIndicatorIconGeometry");
        }

        public static void PushFamiliesLoadedInProjectNotification(this IPopupNotificationsQueue queue, string projectName, int pathsCount)
        {
            queue.PushNotificationWithIcon(PopupNotificationMessages.Revit.FamilyLoadedIntoProject(projectName, pathsCount), "CopyFileIconGeometry");
        }

        public static void PushLoadingFamilyTypesInProjectNotification(this IPopupNotificationsQueue queue, string projectName, int selectedFamilyTypesCount)
        {
            queue.PushNotificationWithIcon(PopupNotificationMessages.Revit.LoadingFamilyTypeIntoProject(projectName, selectedFamilyTypesCount), "ProgressIndicatorIconGeometry");
        }

        public static void PushFamilyTypesLoadedInProjectNotification(this IPopupNotificationsQueue queue, string projectName, int selectedFamilyTypesCount)
        {
            queue.PushNotificationWithIcon(PopupNotificationMessages.Revit.FamilyTypeLoadedIntoProject(projectName, selectedFamilyTypesCount), "CopyFileIconGeometry");
        }
    }
}
