/*
 * Builds the popup notifications for plugin install, update and uninstall, inserting the
 * application name given at construction into each message. Progress messages and the uninstall
 * success message come from the popup factory's format overload. The other results are built
 * directly from a title, a description and a display time: 7 seconds for successes, and 15 seconds
 * plus an error icon resource key for failures. The message members are virtual, so a subclass can
 * override individual texts.
 */
using System;

namespace Connecter.Components.Integration
{
    internal class PluginInstallationNotificatonsProvider : IPluginInstallationNotificationsProvider
    {
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Display time, in seconds, for success popups, converted with TimeSpan.FromSeconds.
        /// </summary>
        public const int DefaulPopupNotificationDelayInSeconds = 7;
        /// <summary>
        /// Display time, in seconds, for failure popups; longer than for successes.
        /// </summary>
        public const int DefaultErrorPopupNotificationsDelayInSeconds = 15;

        /// <summary>
        /// Used as the second line of InstallSuccessful, so overriding it changes that popup.
        /// UpdatingSuccessful formats the same text itself, so the update popup does not change
        /// with an override.
        /// </summary>
        public virtual string EnablePluginsUserText {
            get {
                return string.Format("You need to reload the plugins or restart {0}", ApplicationName);
            }
        }
        /// <summary>
        /// The two newline characters put a blank line between the statement and the question.
        /// </summary>
        public virtual string MultipleInstallationFoundMessage
        {
            get
            {
                return string.Format("Multiple {0} installations found\n\nDo you want to install the plugin to all?", ApplicationName);
            }
        }

        public PluginInstallationNotificatonsProvider(string applicationName)
        {
            ApplicationName = applicationName;
        }

        #region IPluginInstallationNotificationsProvider Members

        /// <summary>
        /// The factory formats the name into the template; display time and icon are left to the
        /// factory's defaults.
        /// </summary>
        public virtual IPopupNotification InstallingPlugin()
        {
            return PopupNotificationFactory.Create("Installing {0} plugin...", ApplicationName);
        }

        public virtual IPopupNotification InstallSuccessful()
        {
            return new PopupNotification(string.Format("{0} plugin installed successfully", ApplicationName), EnablePluginsUserText, TimeSpan.FromSeconds(DefaulPopupNotificationDelayInSeconds));
        }

        public virtual IPopupNotification InstallingFailed()
        {
            // Empty description; the string argument is the resource key of the error icon, which
            // every failure popup here passes.
            return new PopupNotification(string.Format("Installing {0} plugin failed", ApplicationName), string.Empty, "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        public virtual IPopupNotification InstallingInSomeFoldersFailed()
        {
            return new PopupNotification(string.Format("Installing {0} plugin in some folders failed", ApplicationName), string.Empty, "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        public virtual IPopupNotification UpdatingPlugin()
        {
            return PopupNotificationFactory.Create("Updating {0} plugin...", ApplicationName);
        }

        public virtual IPopupNotification UpdatingSuccessful()
        {
            return new PopupNotification(string.Format("{0} plugin updated successfully", ApplicationName), string.Format("You need to reload the plugins or restart {0}", ApplicationName), TimeSpan.FromSeconds(DefaulPopupNotificationDelayInSeconds));
        }

        public virtual IPopupNotification UpdatingFailed()
        {
            return new PopupNotification(string.Format("Updating {0} plugin failed", ApplicationName), string.Empty, "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        public virtual IPopupNotification UpdatingInSomeFoldersFailed()
        {
            return new PopupNotification(string.Format("Updating {0} plugin in some folders failed", ApplicationName), string.Empty, "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        public virtual IPopupNotification UninstallingPluging()
        {
            return PopupNotificationFactory.Create("Uninstalling {0} plugin...", ApplicationName);
        }

        public virtual IPopupNotification UninstallSuccessful()
        {
            return PopupNotificationFactory.Create("{0} plugin uninstalled successfully", ApplicationName);
        }

        /// <summary>
        /// The only popup whose description depends on an argument; the text comes from
        /// GetUninstallFailedDescription.
        /// </summary>
        public virtual IPopupNotification UninstallFailed(PluginInstallStatus status)
        {
            return new PopupNotification(string.Format("Uninstalling {0} plugin failed", ApplicationName), GetUninstallFailedDescription(status), "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        public virtual IPopupNotification UninstallingInSomeFoldersFailed()
        {
            return new PopupNotification(string.Format("Uninstalling {0} plugin from some folders failed", ApplicationName), string.Empty, "MessageDialogErrorIconGeometry", TimeSpan.FromSeconds(DefaultErrorPopupNotificationsDelayInSeconds));
        }

        #region Private Methods

        /// <summary>
        /// Only CannotAccessFiles gets an explanation, telling the user to stop the application and
        /// retry. Every other status yields an empty string, so the popup shows only its title.
        /// </summary>
        private string GetUninstallFailedDescription(PluginInstallStatus status)
        {
            switch (status)
            {
                case PluginInstallStatus.CannotAccessFiles: return string.Format("Some files cannot be deleted. If {0} is running stop it and try again", ApplicationName);
                default: return string.Empty;
            }
        }

        #endregion

        #endregion
    }
}
