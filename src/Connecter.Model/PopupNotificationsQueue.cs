/*
 * Exports the common notification queue, typed for IPopupNotification, as the shared
 * IPopupNotificationsQueue. The class adds nothing to its base.
 */
using JetBrains.Annotations;
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [UsedImplicitly]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPopupNotificationsQueue))]
    internal class PopupNotificationsQueue : CommonNotificationsQueue<IPopupNotification>, IPopupNotificationsQueue
    {
        public PopupNotificationsQueue()
        {
        }
    }
}
