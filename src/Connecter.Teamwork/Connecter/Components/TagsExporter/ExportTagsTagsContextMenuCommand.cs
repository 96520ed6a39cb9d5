/*
 * Adds an "Export Tags" entry to the tags context menu that is always enabled. The command keeps
 * the services it was built with, and on each run passes them to a new TagsExporter along with the
 * tags taken from the menu context, so no exporter state carries over between runs.
 */
using Connecter.Model;
using Connecter.Model.Navigation;
using Connecter.Model.Tags;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.TagsExporter
{
    class ExportTagsTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        readonly IFileSystem mFileSystem;
        readonly IItemsManager mItemsManager;
        readonly IFileBrowserDialog mFileBrowserDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        /// <summary>
        /// Group and priority place the entry among the other tags menu commands.
        /// </summary>
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;
        public override double OrderingPriority => TagsContextMenuCommandOrdering.ExportTagsTags;

        public ExportTagsTagsContextMenuCommand(IFileSystem fileSystem, IItemsManager itemsManager, IFileBrowserDialog fileBrowserDialog, ILoadingDialogPresenterService loadingDialogPresenterService)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mFileBrowserDialog = fileBrowserDialog;
            mLoadingDialogPresenter = loadingDialogPresenterService;
        }

        public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
        {
            return new CommandStatus("Export Tags", CommandAvailability.Enabled);
        }

        public override void Execute(TagsContextMenuCommandContext ctx)
        {
            var exporter = new TagsExporter(mFileSystem, mItemsManager, mFileBrowserDialog, mLoadingDialogPresenter);
            exporter.ExportTagsAsync(ctx.GetTags());
        }
    }
}
