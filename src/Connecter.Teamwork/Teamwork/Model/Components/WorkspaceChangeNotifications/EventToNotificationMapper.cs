using System;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Model.Components.WorkspaceChangeNotifications
{
    /// <summary>
    /// Written from its one caller, WorkspaceChangeNotificationsListener: every workspace event it
    /// receives is turned into its one-line activity text and queued as a change notification.
    /// Events the text builder has no mapping for, or whose entities are gone, queue nothing.
    /// </summary>
    internal class EventToNotificationMapper
    {
        private readonly NotificationTextBuilder mTextBuilder;
        private readonly IWorkspaceNotificationsQueue mNotificationsQueue;

        public EventToNotificationMapper(ITagsTree tagsTree,
                                         IHostedTeamworkWorkspace workspace,
                                         IWorkspaceNotificationsQueue notificationsQueue,
                                         IHostedTeamworkWorkspaceManager workspaceManager,
                                         ICataloguedItemsContainer cataloguedItemsContainer,
                                         ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer)
        {
            mNotificationsQueue = notificationsQueue;
            mTextBuilder = new NotificationTextBuilder(tagsTree, cataloguedItemsContainer, customPropertyDefinitionsContainer);
        }

        public void EventReceived(WorkspaceEventData eventData)
        {
            var evnt = eventData.Event;
            if (!mTextBuilder.CanBuild(evnt))
                return;

            // The user who raised the event names the change; the text builder prefers a name the
            // event itself carries.
            var originator = eventData.Originator;
            var userName = originator != null && originator.UserInfo != null ? originator.UserInfo.UserName : null;
            var text = mTextBuilder.TryBuildNotificationText(userName, evnt, DateTime.Now);
            if (text == null)
                return;

            mNotificationsQueue.PushNotification(new WorkspaceChangeNotification(text, eventData.IsFromThisAppInstance));
        }
    }
}
