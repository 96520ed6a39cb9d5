/*
 * Base for version-control commands that appear in the items, repository and tag context menus.
 * Subclasses supply the status and execute logic for the tag and repository menus. The helpers
 * collect items from selected tags (with descendants) or folders (with subfolders), ask for
 * confirmation on large batches, and raise RequiresRefresh so listeners can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using Connecter;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.Services;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal abstract class VCSContextMenuCommandBase
        : VCSItemsContextMenuCommandBase
        , IRepositoriesContextMenuCommand
        , ITagsContextMenuCommand
    {
        /// <summary>
        /// The warning fires only when the count exceeds this value: 100 items proceed silently,
        /// and 101 prompt.
        /// </summary>
        public const int MaxItemsCountToWarnUser = 100;

        public override string ID => GetType().Name;

        public override double OrderingPriority => double.MaxValue;

        private readonly ElementType mTagOrFoldersElementType;
        /// <summary>
        /// Explicit interface member returning the element type given at construction; the
        /// parameterless constructor passes ElementType.Emtpy.
        /// </summary>
        ElementType ICommonCommand.CommandType => mTagOrFoldersElementType;

        public event EventHandler RequiresRefresh;

        protected VCSContextMenuCommandBase() : this(ElementType.Emtpy)
        {
        }

        protected VCSContextMenuCommandBase(ElementType tagOrFoldersElementType)
        {
            mTagOrFoldersElementType = tagOrFoldersElementType;
        }

        public abstract CommandStatus GetStatus(TagsContextMenuCommandContext ctx);
        public abstract CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx);
        public abstract void Execute(TagsContextMenuCommandContext ctx);
        public abstract void Execute(RepositoriesContextMenuCommandContext ctx);

        protected async Task<bool> ShowTooManyAssetsWarningAsync(IMessageDialog messageDialog)
        {
            var dialogResult = await messageDialog.ShowQuestionWithWarningAsync("You're about to execute a Version Control operation on over 100 assets,\n\nwhich could take a while! Click the \"Proceed\" button if you understand the risks,\n\nor click \"Cancel\" if you'd like to take a second look.", "Proceed", "Cancel").ConfigureAwait(false);
            
            // Only a Yes result means proceed; Cancel or any other result returns false.
            return dialogResult == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Returns true without prompting at or below the threshold, so callers can treat the
        /// result simply as "go ahead".
        /// </summary>
        protected async Task<bool> ShowTooManyAssetsWarningIfNecessaryAsync(IReadOnlyList<IBaseItem> items, IMessageDialog messageDialog)
        {
            if (items.Count > MaxItemsCountToWarnUser)
            {
                return await ShowTooManyAssetsWarningAsync(messageDialog).ConfigureAwait(false);
            }

            return true;
        }

        protected IReadOnlyList<IBaseItem> GetItemsWithVersionsFromTags(TagsContextMenuCommandContext ctx)
        {
            // Covers each selected tag and all its descendants; an item under several of these
            // tags appears only once.
            return ctx.GetTags().DescendantsAndSelf().SelectMany(t => t.TaggedItems).Where(i => i.HasVersions()).Distinct().ToArray();
        }

        protected IReadOnlyList<IBaseItem> GetItemsFromTags(TagsContextMenuCommandContext ctx)
        {
            // Same traversal and de-duplication as above, but keeps items that have no versions.
            return ctx.GetTags().DescendantsAndSelf().SelectMany(t => t.TaggedItems).Distinct().ToArray();
        }

        protected IReadOnlyList<IBaseItem> GetItemsWithVersionsFromFolders(ICataloguedItemsContainer container, RepositoriesContextMenuCommandContext ctx)
        {
            var directoryPaths = ctx.Repositories.Select(r => r.DirectoryPath).ToArray();

            // Subfolders are included. Unlike the tag helpers, no Distinct is applied here.
            return container.GetItemsFromFolders(directoryPaths, includeSubfolders: true).Where(i => i.HasVersions()).ToArray();
        }

        protected void RaiseRequiresRefresh()
        {
            // The null-conditional call makes raising safe when nothing has subscribed.
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
