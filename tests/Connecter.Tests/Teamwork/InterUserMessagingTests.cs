using System;
using Connecter.Components.InterUserMessaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork.Components.InterUserMessagingComponent;
using Connecter.UI;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Opening a link to assets shared by another user (an isolate-view message).
    /// </summary>
    public class InterUserMessagingTests
    {
        [Fact]
        public void AnIsolateViewWhoseItemLookupFailsEndsWithThatFailure()
        {
            var itemsManager = new Mock<IItemsManager>();
            itemsManager.Setup(m => m.GetItemByIDAsync(7)).Throws(new InvalidOperationException("lookup failed"));
            var message = new IsolateViewMessage(new[] { new IsolateViewItemReference { ID = 7 } });
            var action = new ProcessIsolateViewMessageAction(new Mock<IItemsView>().Object, itemsManager.Object, new Mock<IMessageDialog>().Object,
                new Mock<ICurrentStateService>().Object, new Mock<IItemsFiltersManager>().Object, message);

            var task = action.ExecuteAsync();

            var failure = Assert.Throws<AggregateException>(() => task.Wait(5000));
            Assert.Equal("lookup failed", failure.InnerException.Message);
        }
    }
}
