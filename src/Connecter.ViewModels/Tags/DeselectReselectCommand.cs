/*
 * Toggle command that alternates between clearing the tree's selection and restoring it. In the
 * Deselect state, Execute stores the selected nodes, clears the selection and switches to
 * Reselect. In the Reselect state, it selects the stored nodes again, empties the store and
 * switches back. If the selection changes from elsewhere while the command is in Reselect, it
 * drops the stored nodes and returns to Deselect, so an outdated selection is never restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    internal class DeselectReselectCommand : ViewModelCommandBase
    {
        private readonly ITagsTreeView mTagsTreeView;
        /// <summary>
        /// A set, so a node selected twice is stored only once. It holds nodes only while the state
        /// is Reselect.
        /// </summary>
        private readonly HashSet<ITagTreeNodeView> mLastSelectedTags;
        /// <summary>
        /// Execute runs under this instance's ActivateFor and the selection handler runs under its
        /// Guard, which ties the command's own selection changes to the handler.
        /// </summary>
        private readonly EventCascadeGuard mSelectedTagsChangedGuard;

        private DeselectReselectCommandState mState;
        private DeselectReselectCommandState State
        {
            get { return mState; }
            // The setter only raises change notifications for Title and IsEnabled; their values
            // are recomputed in RefreshProperties.
            set
            {
                if (mState == value)
                {
                    return;
                }

                mState = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsEnabled));
            }
        }


        public DeselectReselectCommand(ITagsTreeView tagsView)
            : base(title: null, isVisible: true, isEnabled: true)
        {
            mTagsTreeView = tagsView;

            mLastSelectedTags = new HashSet<ITagTreeNodeView>();

            mState = DeselectReselectCommandState.Deselect;
            mTagsTreeView.SelectedTagsChanged += OnStateServiceSelectedTagsChangedEventHandler;

            mSelectedTagsChangedGuard = new EventCascadeGuard();
        }


        public override void RefreshProperties()
        {
            Title = mState.ToString();
            // Title becomes "Deselect" or "Reselect". In Reselect the command stays enabled with
            // nothing selected, because the stored nodes can still be restored; in Deselect it
            // needs at least one selected tag.
            IsEnabled = State == DeselectReselectCommandState.Reselect || mTagsTreeView.SelectedTags.Any();
        }


        protected override void Execute()
        {
            mSelectedTagsChangedGuard.ActivateFor(() =>
                                                  {
                                                      switch (mState)
                                                      {
                                                          case DeselectReselectCommandState.Deselect:
                                                              mLastSelectedTags.AddRange(mTagsTreeView.SelectedTags);
                                                              mTagsTreeView.DeselectAllTags();
                                                              State = DeselectReselectCommandState.Reselect;
                                                              break;

                                                          case DeselectReselectCommandState.Reselect:
                                                              // The stored nodes are applied before the set is
                                                              // cleared, so Clear does not empty what is being
                                                              // restored.
                                                              mTagsTreeView.SetSelectedTags(mLastSelectedTags);
                                                              mLastSelectedTags.Clear();
                                                              State = DeselectReselectCommandState.Deselect;
                                                              break;
                                                      }
                                                  });
        }


        private void OnStateServiceSelectedTagsChangedEventHandler(object sender, EventArgs e)
        {
            mSelectedTagsChangedGuard.Guard(() =>
                                            {
                                                // In Deselect there is nothing stored, so a
                                                // selection change needs no action.
                                                if (State == DeselectReselectCommandState.Reselect)
                                                {
                                                    State = DeselectReselectCommandState.Deselect;
                                                    mLastSelectedTags.Clear();
                                                }
                                            });
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unsubscribing stops the tree view's event from calling into a disposed command.
            if (disposing)
            {
                this.mTagsTreeView.SelectedTagsChanged -= OnStateServiceSelectedTagsChangedEventHandler;
            }
        }
    }
}
