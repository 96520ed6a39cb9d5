/*
 * Keeps every loaded feedback comment in one master list and mirrors the comments of the current
 * feedback context into a second collection, which a filtered and sorted ListCollectionView
 * exposes for display. SetContext fills the master list from the server and from locally saved
 * drafts and edits, and SetState fills it from a FeedbackState. A separate new-comment editor is
 * recreated whenever the context changes or a comment is submitted; the old editor is then either
 * moved into both lists or disposed. Selection stays exclusive through IsSelected change events,
 * and on dispose the drafts and unsaved edits are written to local storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.Components.Feedback;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	public class FeedbackCommentsViewModel : BaseViewModel
	{
		#region Fields

		/// <summary>
		/// Wraps HandleCommentIsSelectedChanged, which sets IsSelected on other comments and so
		/// raises the same PropertyChanged handler again from inside itself.
		/// </summary>
		private EventCascadeGuard mSelectCommentGuard = new EventCascadeGuard();

		private readonly FeedbackContextsMainViewModel mFeedbackContextsMainViewModel;
		/// <summary>
		/// Saved new-comment edits from SetContext wait here until LoadSavedNewcommentChanges
		/// applies them to NewComment and clears the field, so they are applied at most once.
		/// </summary>
		private DraftCommentState mNewCommentCommentChanges;
		/// <summary>
		/// Master list for all contexts; its CollectionChanged handler hooks events on added
		/// comments and unhooks and disposes removed ones, so removing a comment from here ends its
		/// life.
		/// </summary>
		private readonly ObservableCollectionEx<FeedbackCommentViewModel> mAllComments = new ObservableCollectionEx<FeedbackCommentViewModel>();
		private FeedbackCommentViewModel mSelectedComment;
		private FeedbackCommentViewModel mNewComment;
		/// <summary>
		/// Comments of the current context only, rebuilt by RefreshComments; NewComment joins it
		/// only after it has been posted or turned into a draft.
		/// </summary>
		private readonly ObservableCollectionEx<FeedbackCommentViewModel> mCurrentContextComments;
		private readonly ListCollectionView mCurrentContextCommentsCollectionView;
		private readonly IEnumerable<ByStatusCommentFilter> mFilters;
		#endregion

		#region Construction

		public FeedbackCommentsViewModel(FeedbackContextsMainViewModel feedbackContextsMainViewModel)
		{
			mFeedbackContextsMainViewModel = feedbackContextsMainViewModel;
			mFeedbackContextsMainViewModel.PropertyChanged += OnFeedbackContextsMainViewModelPropertyChangedEventHandler;

			mAllComments.CollectionChanged += OnAllCommentsCollectionChangedEventHandler;

			mCurrentContextComments = new ObservableCollectionEx<FeedbackCommentViewModel>();
			mCurrentContextCommentsCollectionView = new ListCollectionView(mCurrentContextComments);
			mCurrentContextComments.CollectionChanged += OnCurrentContextCommentsCollectionChangedEventHandler;
			// CurrentContextComments is the view over the collection above, so this handler also
			// fires on each Refresh of the view, not just on adds and removes.
			CurrentContextComments.CollectionChanged += OnCurrentContextCollectionViewCollectionChangedEventHandler;

			mCurrentContextCommentsCollectionView.Filter = FilterComments;
			CommentsComparer = new CommentsComparer();
			CommentsComparer.RequiresRefresh += OnCommentsComparerRequiresRefreshEventHandler;
			mCurrentContextCommentsCollectionView.CustomSort = CommentsComparer;

			AddNewCommentCommand = new DelegateCommand(AddNewCommentCommandAction);
			AddDraftCommentCommand = new DelegateCommand(AddDraftCommentCommandAction);
			DeselectAllCommentsCommand = new DelegateCommand(DeselectAllCommentsCommandAction);

			mFilters = new[]
				{
					new ByStatusCommentFilter(CommentStatus.Open),
					new ByStatusCommentFilter(CommentStatus.Resolved),
					new ByStatusCommentFilter(CommentStatus.Canceled),
					new ByStatusCommentFilter(CommentStatus.Done),
				};
			// Turning any filter's IsActive on or off refreshes the view, so the filter predicate
			// is evaluated again.
			foreach (var filter in mFilters)
			{
				filter.PropertyChanged += OnFilterPropertyChangedEventHandler;
			}

			// CurrentContext may still be null here, and the first editor then has no context; the
			// field is set directly, so no SelectedComment change is raised during construction.
			CreateNewEmptyComment();
			mSelectedComment = NewComment;
		}
		#endregion

		IMessageDialog MessageDialog
		{
			get
			{
				return mFeedbackContextsMainViewModel.MessageDialog;
			}
		}

		IFeedbackManager FeedbackManager
		{
			get
			{
				return mFeedbackContextsMainViewModel.FeedbackManager;
			}
		}

		IFeedbackLocalStorage FeedbackLocalStorage
		{
			get
			{
				return mFeedbackContextsMainViewModel.FeedbackLocalStorage;
			}
		}

		public IEnumerable AllComments
		{
			get
			{
				return mAllComments;
			}
		}

		#region Properties

		public FeedbackCommentViewModel SelectedComment
		{
			get
			{
				return mSelectedComment;
			}
			set
			{
				mSelectedComment = value;
				OnPropertyChanged("SelectedComment");
			}
		}

		public FeedbackCommentViewModel NewComment
		{
			get
			{
				return mNewComment;
			}
			set
			{
				OnPropertyChanging("NewComment");
				mNewComment = value;
				OnPropertyChanged("NewComment");
			}
		}

		public CommentsComparer CommentsComparer { get; private set; }

		public ICollectionView CurrentContextComments
		{
			get
			{
				return mCurrentContextCommentsCollectionView;
			}
		}

		public IEnumerable Filters
		{
			get
			{
				return mFilters;
			}
		}
		#endregion

		#region Commands

		public DelegateCommand AddNewCommentCommand { get; private set; }
		void AddNewCommentCommandAction()
		{
			AddNewCommentToContext(false);
		}

		public DelegateCommand AddDraftCommentCommand { get; private set; }
		void AddDraftCommentCommandAction()
		{
			AddNewCommentToContext(true);
		}

		public DelegateCommand DeselectAllCommentsCommand { get; private set; }
		void DeselectAllCommentsCommandAction()
		{
			// Only current-context comments are visited; each IsSelected change goes through the
			// selection handler, which hands the selection back to NewComment.
			foreach (var comment in mCurrentContextComments)
			{
				comment.IsSelected = false;
				comment.ShowAllReplies = false;
			}
		}
		#endregion

		#region Methods

		public bool HasInputInNewComment()
		{
			return NewComment.Text.IsNotNullOrEmpty() || NewComment.Markups.Any();
		}

		/// <summary>
		/// Declared async void, so callers cannot await it and must not assume the comments are
		/// loaded when it returns. Saved state is read first so that drafts and edits can be laid
		/// over the server comments once those are added.
		/// </summary>
		public async void SetContext(FeedbackTarget target)
		{
			var savedState = await LoadSavedStateAsync(target);
			var comments = await mFeedbackContextsMainViewModel.InitializeAsync(target);
			foreach (var comment in comments)
			{
				mAllComments.Add(comment);
			}

			// Draft comments and other saved changes:
			foreach (var draftComment in savedState.DraftComments)
			{
				// Drafts whose context cannot be found are dropped and not shown.
				var feedbackContext = mFeedbackContextsMainViewModel.FindFeedbackContext(draftComment);
				if (feedbackContext != null)
				{
					var comment = FeedbackComment.ForDraftComment(
						feedbackContext,
						mFeedbackContextsMainViewModel.GetCurrentFeedbackAuthor(),
						draftComment.Text,
						draftComment.Timestamp,
						draftComment.Markups,
						draftComment.ConnecterPaths);
					var vm = FeedbackCommentViewModel.ForDraftComment(mFeedbackContextsMainViewModel, comment, feedbackContext);
					mAllComments.Add(vm);
				}
			}
			foreach (var unsavedCommentChanges in savedState.CommentsChanges)
			{
				// Saved edits are matched to comments by Guid; edits whose comment is no longer
				// loaded are ignored.
				var vm = mAllComments.FirstOrDefault((c) => c.Comment.Guid == unsavedCommentChanges.CommentGuid);
				if (vm != null)
				{
					vm.LoadChanges(unsavedCommentChanges);
				}
			}

			mNewCommentCommentChanges = savedState.NewCommentChanges;
			if (mNewCommentCommentChanges != null)
			{
				// A zero context ID skips the lookup, so the current context stays selected. If
				// SelectContext changes CurrentContext, the property handler already applies and
				// clears the saved new-comment edits, and the later LoadSavedNewcommentChanges
				// call does nothing.
				if (mNewCommentCommentChanges.FeedbackContextID != 0)
				{
					// The feedback context might be unknown (e.g. would need to get archived contexts).
					var feedbackContext = mFeedbackContextsMainViewModel.FindFeedbackContext(mNewCommentCommentChanges);
					if (feedbackContext != null)
					{
						mFeedbackContextsMainViewModel.SelectContext(feedbackContext);
					}
				}
			}

			RefreshComments();
			LoadSavedNewcommentChanges();
		}

		public FeedbackState GetFeedbackState()
		{
			return mFeedbackContextsMainViewModel.GetFeedbackState(
				mAllComments
					.Select((vm) => vm.GetState())
					.ToArray()
			);
		}

		/// <summary>
		/// Appends restored comments to whatever is already in the master list; nothing is cleared
		/// first.
		/// </summary>
		public void SetState(FeedbackState state)
		{
			mFeedbackContextsMainViewModel.SetState(state);
			foreach (var commentState in state.CommentStates)
			{
				var vm = new FeedbackCommentViewModel(mFeedbackContextsMainViewModel, commentState);
				mAllComments.Add(vm);
			}
			RefreshComments();
		}

		public IEnumerable<FeedbackCommentViewModel> EnumerateCurrentCommentsWithNewComment()
		{
			// Union drops duplicates and puts NewComment last, so current comments [A, B] give A,
			// B, NewComment.
			return mCurrentContextComments.Union(new[] { NewComment });
		}

		public FeedbackCommentViewModel FindCommentWithMarkupInCurrentCommentsOrNewComment(VisualMarkup markup)
		{
			return EnumerateCurrentCommentsWithNewComment().FirstOrDefault((c) => c.ContainsMarkup(markup));
		}

		/// <summary>
		/// Enumerates the markups of the current context from the newest to the oldest.
		/// </summary>
		/// <returns>The current context markups in reverse.</returns>
		public IEnumerable<VisualMarkup> EnumerateCurrentCommentsWithNewCommentMarkupsInReverse()
		{
			// Comments [A(m1, m2), New(m3)] yield m3, m2, m1.
			return EnumerateCurrentCommentsWithNewComment().Reverse().SelectMany((c) => c.Markups.Reverse());
		}

		internal void ClearCommentsForContext(FeedbackContextViewModel vm)
		{
			// Snapshot with ToArray because each Remove changes mAllComments, which the Where
			// query is reading. Removal also disposes each comment through the collection handler.
			var commentsForContext = mAllComments.Where((c) => c.FeedbackContext == vm.FeedbackContext).ToArray();
			foreach (var comment in commentsForContext)
			{
				mAllComments.Remove(comment);
			}
		}

		internal void RemovingContextStarted(FeedbackContextViewModel feedbackContextViewModel)
		{
			// Only when the context being removed is the selected one is the editor replaced; it
			// takes whatever CurrentContext is at that moment.
			if (feedbackContextViewModel.IsSelected)
			{
				CreateNewEmptyComment();
			}
		}

		async void AddNewCommentToContext(bool isDraft)
		{
			// A fresh editor is installed before the publish is awaited, so the user can keep
			// typing. The old one is unhooked but not disposed, so the IsSelected change below
			// reaches no handler here.
			var oldNewComment = NewComment;
			CreateNewEmptyComment(disposeOldNewComment: false);
			oldNewComment.IsSelected = false;
			bool shouldPublishNewComment = false;
			if (isDraft)
			{
				if (FeedbackManager.HasPermissionsToAddComments)
				{
					oldNewComment.TransitionToDraftState();
					shouldPublishNewComment = true;
				}
				else
				{
					// The permission message is not awaited, and the draft is then disposed below.
					MessageDialog.ShowInsufficientPermissionsAync();
				}
			}
			else
			{
				shouldPublishNewComment = await oldNewComment.PublishCommentAsync();
			}
			if (shouldPublishNewComment)
			{
				// Adding to mAllComments hooks the comment's events again through the collection
				// handler.
				mCurrentContextComments.Add(oldNewComment);
				mAllComments.Add(oldNewComment);
			}
			else
			{
				// Unhooking a second time is harmless, since removing a handler that is not
				// attached does nothing.
				UnhookFromCommentEvents(oldNewComment);
				oldNewComment.Dispose();
			}
		}

		void CreateNewEmptyComment(bool disposeOldNewComment = true)
		{
			if (NewComment != null)
			{
				// Events are unhooked before disposal so that a disposed editor cannot call back
				// into this class.
				UnhookFromCommentEvents(NewComment);

				if (disposeOldNewComment)
				{
					NewComment.Dispose();
				}
			}
			var context = default(IFeedbackContext);
			if (mFeedbackContextsMainViewModel.CurrentContext != null)
			{
				context = mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext;
			}
			NewComment = FeedbackCommentViewModel.ForNewComment(mFeedbackContextsMainViewModel, context);
			HookToCommentEvents(NewComment);
			NewComment.IsSelected = true;
		}

		bool FilterComments(object obj)
		{
			var comment = (FeedbackCommentViewModel)obj;
			return CommentPassesFilters(comment);
		}

		/// <summary>
		/// Only published (Added) comments are filtered; drafts and others always show. With no
		/// active filter everything passes; otherwise a comment passes if any active filter accepts
		/// it, e.g. with Open and Done active a Resolved comment is hidden.
		/// </summary>
		bool CommentPassesFilters(FeedbackCommentViewModel comment)
		{
			if (comment.PublishingStatus == CommentPublishingStatus.Added)
			{
				if (mFilters.Any((f) => f.IsActive))
				{
					return mFilters.Where((f) => f.IsActive).Any((f) => f.PassesFilter(comment));
				}
			}
			return true;
		}

		void RefreshFilters()
		{
			foreach (var filter in mFilters)
			{
				// Counts are taken over all current-context comments, whether or not the filters
				// hide them.
				filter.RefreshCommentsCount(mCurrentContextComments);
			}
		}

		void RefreshComments()
		{
			// With no current context the old list is left as it is.
			if (mFeedbackContextsMainViewModel.CurrentContext == null)
			{
				return;
			}
			foreach (var comment in mCurrentContextComments.ToArray())
			{
				// Each comment is deselected before it is removed, which sends the selection back
				// to NewComment. Each Remove and Add fires the collection handler, so filter
				// counts and the view refresh once per item.
				comment.IsSelected = false;
				mCurrentContextComments.Remove(comment);
			}

			foreach (var comment in mAllComments.Where((c) => (c.FeedbackContext == mFeedbackContextsMainViewModel.CurrentContext.FeedbackContext)))
			{
				mCurrentContextComments.Add(comment);
			}
			RefreshFilters();
		}

		async Task<FeedbackSavedState> LoadSavedStateAsync(FeedbackTarget target)
		{
			try
			{
				// Any failure falls back to an empty state; the error is logged on the thread pool
				// without being awaited.
				return await FeedbackLocalStorage.GetSavedStateAsync(target);
			}
			catch (Exception ex)
			{
				#pragma warning disable 4014
				Task.Run(() => Log.Error(ex, "Error while loading saved feedback state"));
				#pragma warning restore 4014
			}
			return FeedbackSavedState.Empty();
		}

		/// <summary>
		/// Fire-and-forget: OnDispose does not wait for the write to finish.
		/// </summary>
		async void SaveState(FeedbackSavedState state)
		{
			try
			{
				await FeedbackLocalStorage.SaveStateAsync(mFeedbackContextsMainViewModel.Target, state);
			}
			catch (Exception ex)
			{
				#pragma warning disable 4014
				Task.Run(() => Log.Error(ex, "Error while saving feedback state"));
				#pragma warning restore 4014
			}
		}

		FeedbackSavedState GetStateToSave()
		{
			if (mFeedbackContextsMainViewModel.Target == null)
			{
				// No comments were downloaded from server.
				return null;
			}
			try
			{
				// Every draft is saved in full, whether or not it has changed.
				var draftCommentStates = mAllComments
					.Where((c) => c.PublishingStatus == CommentPublishingStatus.Draft)
					.Select((c) => c.GetDraftCommentState())
					.ToArray();
				// Only published comments with unsaved edits in themselves or their replies are
				// saved.
				var changedCommentStates = mAllComments
					.Where((c) => c.PublishingStatus == CommentPublishingStatus.Added)
					.Select((c) => c.GetUnsavedChanges())
					.Where((c) => c.HasUnsavedChangesInCommentOrReplies())
					.ToArray();
				return new FeedbackSavedState(
					NewComment.GetDraftCommentState(),
					draftCommentStates,
					changedCommentStates);
			}
			catch (Exception ex)
			{
				#pragma warning disable 4014
				Task.Run(() => Log.Error(ex, "Error while getting feedback state to state"));
				#pragma warning restore 4014
			}
			// This empty state is not null, so OnDispose still saves it.
			return FeedbackSavedState.Empty();
		}

		void LoadSavedNewcommentChanges()
		{
			if (NewComment != null && mNewCommentCommentChanges != null)
			{
				NewComment.LoadChanges(mNewCommentCommentChanges);
				mNewCommentCommentChanges = null;
			}
		}
		#endregion

		#region Event Management

		/// <summary>
		/// Deselecting any comment hands the selection to NewComment. Selecting comment B deselects
		/// NewComment and every other current comment and collapses their replies; selecting
		/// NewComment itself leaves it selected.
		/// </summary>
		void HandleCommentIsSelectedChanged(FeedbackCommentViewModel comment)
		{
			// Deselect (or select) new comment when another comment is selected
			if (!comment.IsSelected)
			{
				NewComment.IsSelected = true;
				SelectedComment = NewComment;
			}
			else
			{
				if (!object.ReferenceEquals(comment, NewComment))
				{
					NewComment.IsSelected = false;
				}
				SelectedComment = comment;
				// Deselect others if one is selected
				foreach (var c in mCurrentContextComments)
				{
					if (c != comment)
					{
						c.IsSelected = false;
						c.ShowAllReplies = false;
					}
				}
			}
		}

		void HookToCommentEvents(FeedbackCommentViewModel commentVM)
		{
			commentVM.PropertyChanged += OnCommentPropertyChangedEventHandler;
			commentVM.RemoveDraftCommentRequested += OnRemoveDraftCommentRequestedEventHandler;
		}

		void UnhookFromCommentEvents(FeedbackCommentViewModel commentVM)
		{
			commentVM.PropertyChanged -= OnCommentPropertyChangedEventHandler;
			commentVM.RemoveDraftCommentRequested -= OnRemoveDraftCommentRequestedEventHandler;
		}

		void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsActive")
			{
				mCurrentContextCommentsCollectionView.Refresh();
			}
		}

		/// <summary>
		/// Only Add and Remove are handled; other actions neither hook nor unhook events.
		/// </summary>
		void OnAllCommentsCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				foreach (FeedbackCommentViewModel comment in e.NewItems)
				{
					HookToCommentEvents(comment);
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				foreach (FeedbackCommentViewModel comment in e.OldItems)
				{
					UnhookFromCommentEvents(comment);
					comment.Dispose();
				}
			}
		}

		void OnCurrentContextCommentsCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RefreshFilters();
			mCurrentContextCommentsCollectionView.Refresh();
		}

		void OnCommentPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// Selection changes are handled through the guard and return early, without refreshing
			// the view.
			if (e.HasIsSelectedChanged())
			{
				mSelectCommentGuard.GuardAndActivate(() => HandleCommentIsSelectedChanged((FeedbackCommentViewModel)sender));
				return;
			}
			if (
				e.HasStatusChanged() ||
				e.HasPublishingStatusChanged() ||
				e.HasTimestampChanged() ||
				e.HasRecentActivityTimestampChanged()
			)
			{
				// Status and timestamp changes can change filter membership and sort order, so
				// counts and the view are refreshed.
				RefreshFilters();
				mCurrentContextCommentsCollectionView.Refresh();
			}
		}

		void OnRemoveDraftCommentRequestedEventHandler(object sender, EventArgs e)
		{
			var vm = (FeedbackCommentViewModel)sender;
			// Deselected first so that the selection returns to NewComment; removing it from
			// mAllComments then disposes it.
			vm.IsSelected = false;
			mCurrentContextComments.Remove(vm);
			mAllComments.Remove(vm);
		}

		void OnCommentsComparerRequiresRefreshEventHandler(object sender, EventArgs e)
		{
			mCurrentContextCommentsCollectionView.Refresh();
		}

		void OnFeedbackContextsMainViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// The old context's comments are swapped out before the editor is recreated, so the
			// new editor is built for the new CurrentContext, and saved edits are loaded into it
			// afterwards.
			if (e.PropertyName == "CurrentContext")
			{
				// Make sure the new comment is removed from old collection
				RefreshComments();

				if (NewComment != null)
				{
					NewComment.IsSelected = false;
				}
				CreateNewEmptyComment(disposeOldNewComment: true);
				SelectedComment = NewComment;
				LoadSavedNewcommentChanges();
			}
		}

		void OnCurrentContextCollectionViewCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Selection of NewComment is left alone even though NewComment is not in the view.
			if (object.ReferenceEquals(SelectedComment, NewComment))
			{
				// New comment always stays in the collection.
				return;
			}
			// E.g. when context chages, the selected comment could be removed from the CurrentContextComments.
			// Therefore the SelectedComment should be deselected.
			if (!mCurrentContextCommentsCollectionView.Contains(SelectedComment))
			{
				SelectedComment.IsSelected = false;
			}
		}
		#endregion

		#region Dispose
		protected override void OnDispose()
		{
			base.OnDispose();
			// State is read before anything is unhooked or disposed, because it reads the comments
			// and NewComment.
			var stateToSave = GetStateToSave();
			if (stateToSave != null)
			{
				SaveState(stateToSave);
			}

			mCurrentContextComments.CollectionChanged -= OnCurrentContextCommentsCollectionChangedEventHandler;
			CurrentContextComments.CollectionChanged -= OnCurrentContextCollectionViewCollectionChangedEventHandler;

			mAllComments.CollectionChanged -= OnAllCommentsCollectionChangedEventHandler;
			CommentsComparer.RequiresRefresh -= OnCommentsComparerRequiresRefreshEventHandler;

			mFeedbackContextsMainViewModel.PropertyChanged-= OnFeedbackContextsMainViewModelPropertyChangedEventHandler;

			if (NewComment != null)
			{
				UnhookFromCommentEvents(NewComment);
				NewComment.Dispose();
			}

			// The collection handler has already been removed, so each comment is unhooked and
			// disposed here directly.
			foreach (var comment in mAllComments)
			{
				UnhookFromCommentEvents(comment);
				comment.Dispose();
			}

			foreach (var filter in mFilters)
			{
				filter.PropertyChanged -= OnFilterPropertyChangedEventHandler;
			}
		}
		#endregion
	}
}
