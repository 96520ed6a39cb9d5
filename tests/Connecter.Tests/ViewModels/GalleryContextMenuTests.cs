using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The gallery's menu where no tile is gathers the exported items view commands.
    /// </summary>
    public class GalleryContextMenuTests
    {
        /// <summary>
        /// Paste itself can't run here: its status reads the clipboard (System.Windows.Clipboard,
        /// PresentationCore, which Mono lacks), so a command in its group and place stands for it.
        /// </summary>
        [Fact]
        public void TheGalleryMenuListsTheItemsViewCommandsByGroupAndPriority_AndRunsTheClickedOneAndCloses()
        {
            var state = new Mock<ICurrentStateService>();
            state.Setup(s => s.SelectedRepository).Returns(new Mock<IRepository>().Object);
            var paste = new Mock<IItemsViewContextMenuCommand>();
            paste.Setup(c => c.Group).Returns(ItemsViewContextMenuCommandsGroups.Additional);
            paste.Setup(c => c.OrderingPriority).Returns(ItemsViewContextMenuCommandsOrdering.PasteFiles);
            paste.SetupSequence(c => c.GetStatus()).Returns(CommandStatus.NotAvailable).Returns(CommandStatus.Enabled("Paste"));
            var container = new CompositionContainer(new TypeCatalog(typeof(ItemsViewContextMenuViewModel), typeof(CopyRepositoryPathItemsViewCommand), typeof(OpenRepositoryInExplorerItemsViewCommand)));
            container.ComposeExportedValue(state.Object);
            container.ComposeExportedValue(paste.Object);

            var menu = (ItemsViewContextMenuViewModel)container.GetExports<object, IDictionary<string, object>>(ExportViewModel.ViewModelContractName)
                                                               .Single(e => (string)e.Metadata["Name"] == "ItemsViewContextMenuViewModel").Value;
            var closed = 0;
            menu.CloseRequest.Raised += (s, e) => closed++;
            menu.ContextMenuOpened(null);
            var pasteEntry = menu.ContextMenuCommands[1].Commands.Single();
            Assert.False(pasteEntry.IsVisible);
            menu.ContextMenuOpened(null);

            Assert.Equal(new[] { "Open in Explorer", "Copy Path" }, menu.ContextMenuCommands[0].Commands.Select(c => c.Title));
            Assert.True(pasteEntry.IsVisible && pasteEntry.IsEnabled);
            Assert.Equal("Paste", pasteEntry.Title);
            pasteEntry.Command.Execute(null);
            paste.Verify(c => c.Execute(), Times.Once());
            Assert.Equal(1, closed);
        }
    }
}
