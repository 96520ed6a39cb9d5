/*
 * Exports the common notification queue, typed for INotification, as the shared
 * INotificationsQueue. The class adds nothing to its base.
 */
using JetBrains.Annotations;
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [UsedImplicitly]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(INotificationsQueue))]
    internal class NotificationsQueue : CommonNotificationsQueue<INotification>, INotificationsQueue
    {
        public NotificationsQueue()
        {
        }
    }
}
