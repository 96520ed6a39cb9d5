using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using Connecter.Teamwork;
using Connecter.Teamwork.Model.Components.WorkspaceChangeNotifications;
using Moq;
using Xunit;
using TransationType = Connecter.Model.TransationType;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Changes another user made to a hosted workspace become one-line notifications in this
    /// instance's notification queue.
    /// </summary>
    public class SyncNotificationsTests
    {
        private static WorkspaceChangeNotificationsListener Listener(IWorkspace activeWorkspace, ITagsTree tree, out WorkspaceNotificationsQueue queue)
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ActiveWorkspace).Returns(activeWorkspace);
            queue = new WorkspaceNotificationsQueue(settings.Object);
            return new WorkspaceChangeNotificationsListener(tree, settings.Object, queue, new Mock<IHostedTeamworkWorkspaceManager>().Object,
                new CataloguedItemsContainer(), new Mock<ICustomPropertyDefinitionsContainer>().Object);
        }

        [Fact]
        public async Task AnotherUsersNewSubtagIsQueuedWithTheirNameAndAServerlessWorkspaceGetsNone()
        {
            var tree = new TagsTree();
            var logos = new Tag(1, Guid.NewGuid(), "Logos", 1);
            using (var tx = await new TransactionManager().StartTransationAsync(TransationType.Exclusive))
            {
                tree.AddNewTag(tx, logos, null);
                tx.Commit();
            }
            var hosted = new Mock<IHostedTeamworkWorkspace>();
            hosted.Setup(w => w.WorkspaceType).Returns(WorkspaceType.HostedTeamwork);
            WorkspaceNotificationsQueue queue;
            var listener = Listener(hosted.Object, tree, out queue);
            var ann = WorkspaceEventOriginator.User(2, "Ann");

            Assert.Equal(WorkspaceEventsHandlerInitResult.Keep, listener.Initialize());
            await listener.HandleEventAsync(new WorkspaceEventData(ann, false, new CategoryAddedWorkspaceEvent(Guid.NewGuid().ToString(), logos.Guid.ToString(), "Brand")));
            // a subtag of a tag this instance no longer has is skipped
            await listener.HandleEventAsync(new WorkspaceEventData(ann, false, new CategoryAddedWorkspaceEvent(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "Lost")));

            Assert.True(queue.IsSupported);
            var notification = queue.DequeuNotifications().Single();
            Assert.EndsWith("  'Ann' added subtag 'Brand' to Logos", notification.Message);
            Assert.False(notification.IsChangeFromThisAppInstance);

            var serverless = new Mock<IServerlessTeamworkWorkspace>();
            serverless.Setup(w => w.WorkspaceType).Returns(WorkspaceType.Teamwork);
            Assert.Equal(WorkspaceEventsHandlerInitResult.Discard, Listener(serverless.Object, tree, out queue).Initialize());
        }
    }
}
