using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Components.ModelsVisualizer;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.Items;
using Connecter.UndoRedo;
using Connecter.ViewModels;
using Xunit;

namespace Connecter.Tests.Core
{
    /// <summary>
    /// Rules of the 012/021 contracts that jobs rest on: version activity recorded as workspace
    /// events, the feedback undo history, collection diffs and material sources.
    /// </summary>
    public class ContractsTests
    {
        [Fact]
        public void A_comment_added_to_a_version_is_recorded_as_a_workspace_event_and_in_its_activity_history()
        {
            WorkspaceEventsRegistry.ClearEvents();
            var itemGuid = Guid.NewGuid();
            var publisher = new VersionPublisher(Guid.NewGuid(), "Ann");
            var version = VersionEntity.Create(1, itemGuid, 1, publisher, "first", null, "chair.max", 10);

            var comment = version.CreateComment(publisher, "looks good");

            var recorded = Assert.IsType<ItemVersionCommentAddedWorkspaceEvent>(Assert.Single(WorkspaceEventsRegistry.GetEvents()));
            Assert.Equal(itemGuid, recorded.ItemGuid);
            Assert.Equal(version.Guid, recorded.VersionGuid);
            Assert.Equal(comment.Guid, recorded.CommentGuid);

            // The activity history keeps the event serialized; reading it back gives the same event.
            var activity = version.ActivityHistory.Last();
            var readBack = Assert.IsType<ItemVersionCommentAddedWorkspaceEvent>(activity.DeserializeEvent());
            Assert.Equal(comment.Guid, readBack.CommentGuid);
            Assert.Equal("looks good", readBack.Text);
            Assert.Equal("Ann", readBack.Publisher.Name);
            WorkspaceEventsRegistry.ClearEvents();
        }

        [Fact]
        public void Moving_a_preview_next_to_a_neighbour_swaps_the_two_and_a_farther_move_shifts_the_ones_between()
        {
            WorkspaceEventsRegistry.ClearEvents();
            var item = new ItemEntity(FilePath.Create("/tmp/assets/chair.max"), "chair", ItemRating.None);
            var previews = Enumerable.Range(0, 3)
                .Select(i => new PreviewEntity(Guid.NewGuid(), FilePath.Create("/tmp/assets/chair" + i + ".png"), 10, 10))
                .ToArray();
            item.AddPreviews(previews, CustomPreviewInsertPosition.Last);
            WorkspaceEventsRegistry.ClearEvents();

            Assert.True(item.ChangePreviewPosition(previews[0], 1));
            Assert.Equal(new[] { 1, 0, 2 }, previews.Select(p => p.Index));
            var swap = Assert.IsType<ItemPreviewsOrderingChangedWorkspaceEvent>(Assert.Single(WorkspaceEventsRegistry.GetEvents()));
            Assert.Equal(2, swap.Changes.Length);

            // previews[1] is first now; moving it to the end shifts the other two one place up.
            Assert.True(item.ChangePreviewPosition(previews[1], 2));
            Assert.Equal(new[] { 0, 2, 1 }, previews.Select(p => p.Index));

            Assert.False(item.ChangePreviewPosition(previews[2], 1));
            WorkspaceEventsRegistry.ClearEvents();
        }

        [Fact]
        public void Workspace_events_are_kept_per_thread_until_that_thread_clears_them()
        {
            WorkspaceEventsRegistry.ClearEvents();
            var publisher = new VersionPublisher(Guid.NewGuid(), "Ann");
            var version = VersionEntity.Create(1, Guid.NewGuid(), 1, publisher, "first", null, "chair.max", 10);

            // Waited for without await, so the checks below stay on this test's own thread.
            int seenOnOtherThread = Task.Factory.StartNew(() =>
            {
                version.CreateComment(publisher, "from another thread");
                int count = WorkspaceEventsRegistry.GetEvents().Count();
                WorkspaceEventsRegistry.ClearEvents();
                return count;
            }, TaskCreationOptions.LongRunning).Result;

            Assert.Equal(1, seenOnOtherThread);
            Assert.Empty(WorkspaceEventsRegistry.GetEvents());

            version.CreateComment(publisher, "here");
            Assert.Single(WorkspaceEventsRegistry.GetEvents());
            WorkspaceEventsRegistry.ClearEvents();
            Assert.Empty(WorkspaceEventsRegistry.GetEvents());
        }

        private sealed class Shape
        {
            public UndoHistory History;
            private int mWidth;

            // Like the markups: every change of the property is offered to the history.
            public int Width
            {
                get { return mWidth; }
                set
                {
                    var old = mWidth;
                    mWidth = value;
                    History?.Add(PropertyUndoRedoChange.Create(this, nameof(Width), old, value));
                }
            }
        }

        [Fact]
        public void Undo_and_redo_replay_property_changes_and_changes_raised_by_the_undo_itself_are_not_recorded()
        {
            var history = new UndoHistory(int.MaxValue);
            var shape = new Shape { History = history };
            shape.Width = 2;
            shape.Width = 5;

            Assert.True(history.Undo());
            Assert.Equal(2, shape.Width);
            Assert.True(history.Undo());
            Assert.Equal(0, shape.Width);
            Assert.False(history.Undo());
            Assert.Empty(history.Changes);
            Assert.True(history.CanRedo);

            Assert.True(history.Redo());
            Assert.True(history.Redo());
            Assert.Equal(5, shape.Width);
            Assert.False(history.Redo());
            Assert.Equal(2, history.Changes.Count());
        }

        [Fact]
        public void A_new_change_clears_redo_and_the_oldest_steps_fall_off_past_the_depth()
        {
            var history = new UndoHistory(2);
            var shape = new Shape { History = history };
            shape.Width = 1;
            shape.Width = 2;
            shape.Width = 3;

            Assert.Equal(2, history.Changes.Count());
            history.Undo();
            shape.Width = 7;
            Assert.False(history.CanRedo);

            history.Undo();
            history.Undo();
            Assert.False(history.Undo());
            Assert.Equal(1, shape.Width);
        }

        [Fact]
        public void A_step_of_several_changes_is_undone_in_reverse_order()
        {
            var order = new List<string>();
            var history = new UndoHistory(10);
            history.Add(new UndoRedoChange[] { new Recording("a", order), new Recording("b", order) });

            history.Undo();
            history.Redo();

            Assert.Equal(new[] { "undo b", "undo a", "redo a", "redo b" }, order);
        }

        private sealed class Recording : UndoRedoChange
        {
            private readonly string mName;
            private readonly List<string> mOrder;

            public Recording(string name, List<string> order)
            {
                mName = name;
                mOrder = order;
            }

            public override void Undo() => mOrder.Add("undo " + mName);

            public override void Redo() => mOrder.Add("redo " + mName);
        }

        [Fact]
        public void A_diff_lists_what_to_add_and_remove_to_reach_the_other_collection()
        {
            var change = new[] { "a", "b", "c" }.DiffWith(new[] { "b", "c", "d" });

            Assert.Equal(new[] { "d" }, change.AddedItems);
            Assert.Equal(new[] { "a" }, change.RemovedItems);
            Assert.False(new[] { "x" }.DiffWith(new[] { "x" }).HasChanges);
        }

        [Fact]
        public void Grouping_into_sets_by_key_uses_the_given_key_comparer()
        {
            var groups = new[] { "Wood.png", "wood.jpg", "Stone.png" }.ToDictionaryOfHashSet(n => n.Substring(0, n.IndexOf('.')), StringComparer.OrdinalIgnoreCase);

            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { "Wood.png", "wood.jpg" }, groups["WOOD"].OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void Every_item_type_the_ids_define_is_a_valid_id_and_none_past_them()
        {
            Assert.All(new[] { ItemTypeIds.Model, ItemTypeIds.Video, ItemTypeIds.Audio, ItemTypeIds.Script }, id => Assert.True(ItemTypeIds.IsValidID(id)));
            Assert.False(ItemTypeIds.IsValidID(0));
            Assert.False(ItemTypeIds.IsValidID(10));
        }

        [Fact]
        public void A_texture_files_source_without_ignored_files_keeps_the_others_and_other_sources_stay_as_they_are()
        {
            var albedo = FilePath.Create("/tmp/mat/albedo.png");
            var rough = FilePath.Create("/tmp/mat/roughness.png");
            var source = MaterialSource.FromTextureFilePath(new[] { albedo, rough });

            var reduced = source.WithoutTextureFiles(new[] { rough.FileName });

            Assert.True(reduced.IsTextureFilePaths());
            Assert.Equal(new[] { albedo }, reduced.TextureFilePaths);

            var fromFile = MaterialSource.FromFilePath(FilePath.Create("/tmp/mat.zip"));
            Assert.Same(fromFile, fromFile.WithoutTextureFiles(new[] { rough.FileName }));
            Assert.False(MaterialSource.None.IsNotNullOrNone());
        }

        [Fact]
        public void An_archive_entry_is_named_by_the_last_segment_of_its_full_name()
        {
            var archive = FilePath.Create("/tmp/pack.zip");
            var entries = new ArchiveEntriesList(archive, new[] { "textures/wood/albedo.png", "readme.txt" });

            Assert.Equal(new[] { "albedo.png", "readme.txt" }, entries.EntryPaths.Select(e => e.FileName.Value));
            Assert.All(entries.EntryPaths, e => Assert.Equal(archive, e.ArchiveFilePath));
            Assert.Equal(new ArchiveEntryPath(archive, "readme.txt"), entries.EntryPaths.Last());
        }

        [Fact]
        public void A_folder_move_keeps_an_external_image_comment_in_its_subfolder_below_the_new_folder()
        {
            JSONSerializer.RegisterConverters(new FeedbackContextConverter(), new FeedbackContextSourceConverter());
            var image = ExternalImageFeedbackContext.Create(FilePath.Create("/tmp/assets/wood/refs/grain.png"));
            var entity = ItemFeedbackContextEntity.CreateNewForFeedbackContext(1, Guid.NewGuid(), image);
            WorkspaceEventsRegistry.ClearEvents();

            entity.UpdateExternalImageDirectoryPath(DirectoryPath.Create("/tmp/assets/wood"), DirectoryPath.Create("/tmp/assets/oak"));

            var moved = (ExternalImageFeedbackContext)entity.ToFeedbackContext();
            Assert.Equal(FilePath.Create("/tmp/assets/oak/refs/grain.png"), moved.ContextSource.AsExternalAssetFeedbackContextSource().FilePath);
        }

        [Fact]
        public void The_no_key_combination_counts_as_none_and_a_shortcut_does_not()
        {
            Assert.True(KeyCombination.None.IsNullOrNone());
            Assert.False(KeyCombination.ControlAnd(System.Windows.Input.Key.A).IsNullOrNone());
        }
    }
}
