/*
 * Extension helpers that push the fixed 3ds Max plugin install messages onto a popup notification
 * queue, covering the start of an install, success, a generic failure, a corrupted package and an
 * invalid package. Callers get consistent texts without repeating the literals.
 */
using Connecter;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal static class PopupNotificationQueueExtensions
	{
		public static void PushInstallingMaxPluginNotification(this IPopupNotificationsQueue queue)
		{
			queue.PushNotification("INSTALLING MAX PLUGIN...");
		}

		public static void PushErrorWhileInstalingMaxPlugin(this IPopupNotificationsQueue queue)
		{
			queue.PushNotification("ERROR WHILE INSTALLING MAX PLUGIN");
		}

		public static void PushInstallMaxPluginSuccessfulNotification(this IPopupNotificationsQueue queue)
		{
			queue.PushNotification("MAX PLUGIN INSTALLED SUCCESSFULLY");
		}

		public static void PushErrorWhileInstallingMaxPluginPackageIsCorrupted(this IPopupNotificationsQueue queue)
		{
			queue.PushNotification("ERROR WHILE INSTALLING MAX PLUGIN", "This plugin package is corrupted");
		}

		public static void PushInvalidPackageNotification(this IPopupNotificationsQueue queue)
		{
			queue.PushNotification("Package is not valid");
		}

		/// <summary>
		/// This overload works on the general notification queue and builds its message from the
		/// shared integration template, using the plugin name and the installed version.
		/// </summary>
		public static void PushInstallMaxPluginSuccessfulNotification(this INotificationsQueue queue, VersionInfo version)
		{
			queue.PushNotification(PopupNotificationMessages.Integrations.PluginInstalledSuccessfully("3ds Max integration", version));
		}
	}
}
