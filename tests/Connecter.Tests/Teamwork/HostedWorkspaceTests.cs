using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.Tools.WorkspaceMigrationTool;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The hosted (PostgreSQL) workspace pieces that run without a server: the data providers the
    /// PostgreSQL data access factory serves, the schema template a new workspace is made from, the
    /// workspace's identity and a version comment's update.
    /// </summary>
    public class HostedWorkspaceTests
    {
        /// <summary>
        /// Every contract a registry type exports is served by the factory's own container as
        /// that type (a contract exported twice in the registry, or a provider missing from it,
        /// fails here).
        /// </summary>
        [Fact]
        public void TheFactoryServesEveryRegisteredProviderUnderEachContractItExports()
        {
            var factory = new PostgreSqlTeamworkDataAccessFactory(null);
            var create = typeof(PostgreSqlTeamworkDataAccessFactory).GetMethod("CreateDataProvider");

            var types = PostgreSqlDataProvidersTypeRegistry.Types;
            Assert.Contains(typeof(Connecter.Teamwork.DataAccess.HostedWorkspace.ItemFeedbackContextsDataProvider), types);
            foreach (var type in types)
            {
                foreach (var contract in type.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().Select(e => e.ContractType))
                {
                    var provider = create.MakeGenericMethod(contract).Invoke(factory, new object[] { OperationType.Query });
                    Assert.IsType(type, provider);
                }
            }
        }

        /// <summary>
        /// The template goes through string.Format with the database name, as the initializer
        /// passes it, and creates the tables the program's own SQL reads and the notification the
        /// events monitor listens for.
        /// </summary>
        [Fact]
        public void TheWorkspaceTemplateCreatesTheTablesTheProgramQueries()
        {
            var sql = string.Format(Connecter.Teamwork.Core.Properties.Resources.CreateNewTeamworkWorkspaceSqlTemplate, "workspace1").ToLowerInvariant();

            foreach (var table in new[] { "workspacemetadata", "locks", "usersettings", "itemattributes", "repositoryattributes", "tagattributes",
                "items_tags", "items", "previews", "workspaceevents", "itemversionvariants", "itemfeedbackcontexts", "itemversionfeedbackcontexts" })
            {
                Assert.Contains("create table " + table + "\n", sql.Replace("if not exists ", "").Replace("\r", ""));
            }
            Assert.Contains("pg_notify('workspace_event_insrted_event'", sql);
        }

        /// <summary>
        /// Two workspaces on the same server and database are equal whatever their ID or login
        /// object, so a hashed set finds the one through the other.
        /// </summary>
        [Fact]
        public void AWorkspaceOnTheSameDatabaseIsFoundInAHashedSet()
        {
            var settings = new Mock<IWorkspaceSettingsProvider>().Object;
            var path = DirectoryPath.Create(Path.GetTempPath());
            var listed = new HostedTeamworkWorkspace(new TeamworkServerLoginCredentials("db.example", 5432, "studio", null, false), settings, 3, Guid.NewGuid().ToString(), "studio_db", "Studio", path);
            var opened = new HostedTeamworkWorkspace(new TeamworkServerLoginCredentials("db.example", 5432, "studio", null, false), settings, 4, Guid.NewGuid().ToString(), "studio_db", "Studio", path);

            var workspaces = new HashSet<IWorkspace> { listed };

            Assert.Equal<IWorkspace>(listed, opened);
            Assert.Contains(opened, workspaces);
        }

        private static FeedbackComment StoredCommentWithANewReply(FeedbackAuthor author)
        {
            var comment = new FeedbackComment(null, author);
            comment.InitializeID(5);
            comment.UpdateMarkups(null); // the markup type needs WPF
            typeof(FeedbackComment).GetProperty("Replies").SetValue(comment, new[] { new FeedbackReply(author) });
            return comment;
        }

        /// <summary>
        /// A version comment edited with a new reply (ID 0): the save gives the reply's entity an
        /// ID, and the caller's reply takes it.
        /// </summary>
        [Fact]
        public void ANewReplyOfAnUpdatedVersionCommentTakesTheIDItIsStoredUnder()
        {
            var author = new FeedbackAuthor(Guid.NewGuid(), "Ann");
            var comment = StoredCommentWithANewReply(author);

            var stored = new VersionFeedbackCommentEntity(null, 5, comment.Guid, author, "Scale it", "[]", DateTime.UtcNow, CommentStatus.Open);
            var feedback = new Mock<IItemVersionFeedbackContextsDataProvider>();
            feedback.Setup(f => f.GetCommentByID(5)).Returns(stored);
            var versions = new Mock<IItemVersionsDataProvider>();
            versions.Setup(v => v.GetRegistryByVersionGuid(It.IsAny<Guid>())).Returns(new Mock<IVersionActivityRegistry>().Object);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<IItemVersionFeedbackContextsDataProvider>()).Returns(feedback.Object);
            command.Setup(c => c.GetDataProvider<IItemVersionsDataProvider>()).Returns(versions.Object);
            // the save gives each new reply its ID
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Func<IWorkspaceCommandContext, VersionFeedbackCommentEntity>>()))
                .Returns((WorkspaceCommandOptions o, Func<IWorkspaceCommandContext, VersionFeedbackCommentEntity> f) =>
                {
                    var entity = f(command.Object);
                    typeof(VersionFeedbackReplyEntity).GetProperty("ID").SetValue(entity.Replies.Single(), 9L);
                    return Task.FromResult(entity);
                });
            var user = new Mock<IHostedTeamworkWorkspaceUser>();
            user.Setup(u => u.Guid).Returns(author.Guid);
            var state = new Mock<ITeamworkModuleState>();
            state.Setup(s => s.ActiveUser).Returns(user.Object);

            var result = new UpdateItemVersionCommentAction(state.Object, workspace.Object, new UpdateItemVersionCommentActionParams(Guid.NewGuid(), comment)).ExecuteAsync().Result;

            Assert.Equal(FeedbackActionResult.Success, result);
            Assert.Equal(9, comment.Replies.Single().ID);
        }

        /// <summary>
        /// The same for an asset comment: the reply keeps the ID it is stored under, so a later
        /// update does not store it again.
        /// </summary>
        [Fact]
        public void ANewReplyOfAnUpdatedAssetCommentTakesTheIDItIsStoredUnder()
        {
            var author = new FeedbackAuthor(Guid.NewGuid(), "Ann");
            var comment = StoredCommentWithANewReply(author);
            var feedback = Mock.Of<IItemFeedbackContextsDataProvider>(f => f.GetCommentByID(5) == new FeedbackCommentEntity(null, 5, comment.Guid, author, "Scale it", "[]", DateTime.UtcNow, CommentStatus.Open));
            var command = Mock.Of<IWorkspaceCommandContext>(c => c.GetDataProvider<IItemFeedbackContextsDataProvider>() == feedback);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Func<IWorkspaceCommandContext, FeedbackCommentEntity>>()))
                .Returns((WorkspaceCommandOptions o, Func<IWorkspaceCommandContext, FeedbackCommentEntity> f) =>
                {
                    var entity = f(command);
                    typeof(FeedbackReplyEntity).GetProperty("ID").SetValue(entity.Replies.Single(), 9L);
                    return Task.FromResult(entity);
                });
            var state = Mock.Of<ITeamworkModuleState>(s => s.ActiveUser == Mock.Of<IHostedTeamworkWorkspaceUser>(u => u.Guid == author.Guid));

            var result = new UpdateItemCommentAction(state, workspace.Object, new UpdateItemCommentActionParams(Guid.NewGuid(), comment)).ExecuteAsync().Result;

            Assert.Equal(FeedbackActionResult.Success, result);
            Assert.Equal(9, comment.Replies.Single().ID);
        }

        /// <summary>
        /// A rerun of the move from a shared-folder workspace links the assets the target holds
        /// already by path and copies the attributes of the new assets alone.
        /// </summary>
        [Fact]
        public void ARerunOfTheTransferCopiesTheAttributesOfTheNewAssetsOnly()
        {
            var folder = DirectoryPath.Create(Path.GetTempPath());
            FilePath linked = folder.GetFilePath("linked.max"), added = folder.GetFilePath("added.max");
            Func<FilePath, long, ItemEntity> item = (path, id) =>
            {
                var entity = new ItemEntity(path, null, ItemRating.None);
                typeof(ItemEntity).GetProperty("ID").SetValue(entity, id);
                return entity;
            };
            Func<FilePath, ItemAttribute> attribute = path => ItemAttribute.Create(Mock.Of<IBaseItem>(i => i.FilePath == path), 1, "x");
            var source = new Mock<IWorkspaceServiceProvider>();
            source.Setup(s => s.StartWorkspaceQuery(It.IsAny<Func<IWorkspaceQueryContext, IEnumerable<ItemEntity>>>())).Returns(new[] { item(linked, 1), item(added, 2) });
            source.Setup(s => s.StartWorkspaceQuery(It.IsAny<Func<IWorkspaceQueryContext, IEnumerable<ItemAttribute>>>())).Returns(new[] { attribute(linked), attribute(added) });
            var attributes = new Mock<IItemAttributesDataProvider>();
            var target = new Mock<IWorkspaceCommandContext>();
            target.Setup(c => c.GetDataProvider<IItemsDataProvider>()).Returns(Mock.Of<IItemsDataProvider>(p => p.GetAll(ItemLoadOptions.None) == new[] { item(linked, 7) }));
            target.Setup(c => c.GetDataProvider<IItemAttributesDataProvider>()).Returns(attributes.Object);
            var workspace = (ITeamworkWorkspace)new Mock<ITeamworkWorkspace>().As<IFileSystemWorkspace>().Object;
            var transfer = new ServerlessTeamworkToHostedTeamworkWorkspaceTransferAction(null, null, null, new TeamworkWorkspaceAccessData(null, workspace, null, false), null, Mock.Of<IProgress<string>>(), 0);

            foreach (var step in new[] { "TransferItems", "TransferItemAttributes" })
            {
                transfer.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(transfer, new object[] { target.Object, source.Object });
            }

            attributes.Verify(p => p.Add(It.IsAny<ItemAttribute>()), Times.Once());
            attributes.Verify(p => p.Add(It.Is<ItemAttribute>(a => a.FullPathEnc == added.FullPathEnc)));
        }
    }
}
