/*
 * Builds the popup shown when a dedicated instance starts, naming it and giving a Stop button
 * bound to the given action.
 */
using System;

namespace Connecter.Components.Integration
{
	internal static class PopupNotificationsFactory
	{
		public static IPopupNotification StartingNewDedicatedInstance(DedicatedInstanceInfo info, Action stopAction)
		{
			return PopupNotification.WithButton(
				PopupNotificationMessages.Integrations.StartingDedicatedInstance(info.ApplicationName, info.InstanceName),
				"Stop", stopAction, true);
		}
	}
}
