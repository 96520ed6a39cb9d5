/*
 * Puts fixed user-facing messages about integration plugin updates onto notification queues, so
 * callers do not build the text themselves. The two PushPluginUpdateAvailableNotification
 * overloads share a name but extend different interfaces. The count form goes to
 * IPopupNotificationsQueue as plain text. The per-plugin form goes to INotificationsQueue with an
 * "Install update" button.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;
using Connecter.Integration;

namespace Connecter.Integration
{
    internal static class NotificationsExtensions
    {
        public static void PushPluginsUpToDateNotification(this IPopupNotificationsQueue queue)
        {
            queue.PushNotification("All integrations are up-to-date");
        }

        public static void PushCheckingForPluginUpdatesFailed(this IPopupNotificationsQueue queue)
        {
            // The icon is passed as a resource key string, not as an image, so the key must match
            // a resource the queue can resolve.
            queue.PushNotificationWithIcon("Sorry... checking for plugin updates failed", "MessageDialogErrorIconGeometry");
        }

        public static void PushPluginUpdateAvailableNotification(this IPopupNotificationsQueue queue, int count)
        {
            queue.PushNotification(PopupNotificationMessages.Integrations.PluginUpdatesAvailable(count));
        }

        public static void PushPluginUpdateAvailableNotification(this INotificationsQueue queue, string pluginName, VersionInfo version, Func<Task> installUpdate)
        {
            // installUpdate is handed to the queue together with the button label; this method
            // never invokes it itself.
            queue.PushNotificationWithButton(PopupNotificationMessages.Integrations.PluginUpdateAvailable(pluginName, version), "Install update", installUpdate);
        }

        public static void PushNewIntegrationsAvailableNotification(this INotificationsQueue queue, string pluginName)
        {
            queue.PushNotification(PopupNotificationMessages.Integrations.NewIntegrationsAvailable(pluginName));
        }
    }
}
