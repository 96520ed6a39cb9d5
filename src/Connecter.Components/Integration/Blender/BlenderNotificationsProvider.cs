/*
 * Supplies the popup notifications shown while the Blender plugin is installed, updated or
 * uninstalled. Each method builds a new PopupNotification and keeps no state, so callers may ask
 * for them in any order. Progress messages use the text-only constructor. Success messages for
 * install and update add a reload hint and a 7-second TimeSpan. Every failure message passes an
 * empty detail text, the error icon resource key and a 15-second TimeSpan.
 */
using System;

namespace Connecter.Components.Integration.Blender
{
	internal class BlenderNotificationsProvider : IPluginInstallationNotificationsProvider
	{
		private const int PopupNotificationDelayInSeconds = 7;
		private const int ErrorPopupNotificationsDelayInSeconds = 15;
		/// <summary>
		/// Shared detail line for install and update success, so both tell the user that Blender
		/// must reload its plugins.
		/// </summary>
		private const string YouNeedToReloadPluginsText = "You need to reload the plugins or restart Blender";
		/// <summary>
		/// A resource key, not an icon object; every failure notification passes this same key.
		/// </summary>
		private const string ErrorIconResourceKey = "MessageDialogErrorIconGeometry";

		/// <summary>
		/// The two line breaks put a blank line between the heading and the question.
		/// </summary>
		public string MultipleInstallationFoundMessage
		{
			get { return "Multiple Blender installations found\n\nDo you wan't to install the plugin to all?"; }
		}

		public IPopupNotification InstallingPlugin()
		{
			return new PopupNotification("Installing Blender plugin...");
		}

		public IPopupNotification InstallSuccessful()
		{
			return new PopupNotification("Blender plugin installed successfully", YouNeedToReloadPluginsText,
				TimeSpan.FromSeconds(PopupNotificationDelayInSeconds));
		}

		/// <summary>
		/// Also used as the generic error popup when the package install action throws at any step.
		/// </summary>
		public IPopupNotification InstallingFailed()
		{
			return new PopupNotification("Installing Blender plugin failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}

		public IPopupNotification InstallingInSomeFoldersFailed()
		{
			return new PopupNotification("Installing Blender plugin in some folders failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}

		public IPopupNotification UpdatingPlugin()
		{
			return new PopupNotification("Updating Blender plugin...");
		}

		public IPopupNotification UpdatingSuccessful()
		{
			return new PopupNotification("Blender plugin updated successfully", YouNeedToReloadPluginsText,
				TimeSpan.FromSeconds(PopupNotificationDelayInSeconds));
		}

		public IPopupNotification UpdatingFailed()
		{
			return new PopupNotification("Updating Blender plugin failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}

		public IPopupNotification UpdatingInSomeFoldersFailed()
		{
			return new PopupNotification("Updating Blender plugin in some folders failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}

		public IPopupNotification UninstallingPluging()
		{
			return new PopupNotification("Uninstalling Blender plugin...");
		}

		public IPopupNotification UninstallSuccessful()
		{
			return new PopupNotification("Blender plugin uninstalled successfully");
		}

		public IPopupNotification UninstallFailed(PluginInstallStatus status)
		{
			return new PopupNotification("Uninstalling Blender plugin failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}

		public IPopupNotification UninstallingInSomeFoldersFailed()
		{
			return new PopupNotification("Uninstalling Blender plugin in some folders failed", string.Empty,
				ErrorIconResourceKey,
				TimeSpan.FromSeconds(ErrorPopupNotificationsDelayInSeconds));
		}
	}
}
