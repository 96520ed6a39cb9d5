using System;
using System.Collections.Generic;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The popup notifications as the main window shows them: what is pushed to the exported
    /// queue reaches the view model of a new popup view.
    /// </summary>
    public class PopupNotificationsTests
    {
        [Fact]
        public void NotificationsPushedBeforeAndAfterTheStart_EachReachANewPopupsViewModel()
        {
            var queue = new PopupNotificationsQueue();
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.BeginInvoke(It.IsAny<Action>())).Callback((Action a) => a());
            var shown = new List<IPopupNotification>();
            var early = new PopupNotification("Connecter needs restart to apply this change");
            queue.PushNotification(early);

            new PopupNotificationsPresenter(queue, dispatcher.Object, () =>
            {
                var popup = new Mock<IPopupNotificationViewModel>();
                popup.Setup(p => p.Initialize(It.IsAny<IPopupNotification>())).Callback((IPopupNotification n) => shown.Add(n));
                return popup.Object;
            }).Start();
            var later = PopupNotification.WithButton("FILE TAGGED", "UNDO", () => { });
            queue.PushNotification(later);

            Assert.Equal(new IPopupNotification[] { early, later }, shown);
            Assert.False(queue.HasNotifications);
        }
    }
}
