/*
 * Sorting for feedback comments. CommentsComparer is the IComparer for the list. It first
 * separates comments by publishing status. It can then group by status or by author, and otherwise
 * defers to whichever child comparer is current: creation timestamp or latest activity. Each child
 * picks an ascending or descending delegate when its sort mode changes and asks the parent to make
 * it current. The parent resets the previously current child to no sort and raises
 * RequiresRefresh. The two grouping options exclude each other.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.Collections;

	using Connecter.Components.Feedback;

	using sybelio.ComponentModel;

	public abstract class CommentsComparerBase : SorterViewModelBase<FeedbackCommentViewModel>
	{
		readonly CommentsComparer mParent;

		/// <summary>
		/// Assigned by subclasses in OnSortModeChanged; Compare depends on it having been assigned
		/// before use.
		/// </summary>
		protected Func<FeedbackCommentViewModel, FeedbackCommentViewModel, int> mCompareTimestampsAction;

		public CommentsComparerBase(CommentsComparer parent)
		{
			// Children call back into the parent to find out whether they are current and to
			// become current.
			mParent = parent;

			SetSortMode(SortMode.None);
		}

		public override int Compare(FeedbackCommentViewModel commentX, FeedbackCommentViewModel commentY)
		{
			return mCompareTimestampsAction(commentX, commentY);
		}

		protected override bool IsCurrentSorter()
		{
			return mParent.IsCurrentSorter(this);
		}

		protected override void MakeCurrentSorter()
		{
			mParent.MakeCurrentSorter(this);
		}
	}

	public class ByActivityCommentsComparer : CommentsComparerBase
	{
		public ByActivityCommentsComparer(CommentsComparer parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Any mode other than Ascending, including None, selects the descending comparison.
		/// </summary>
		protected override void OnSortModeChanged()
		{
			base.OnSortModeChanged();

			if (SortMode == SortMode.Ascending)
			{
				mCompareTimestampsAction = CompareAscending;
			}
			else
			{
				mCompareTimestampsAction = CompareDescending;
			}
		}

		int CompareAscending(FeedbackCommentViewModel commentX, FeedbackCommentViewModel commentY)
		{
			// Ties return 0, so equal activity times compare equal whichever is compared first.
			return commentX.RecentActivityTimestamp.CompareTo(commentY.RecentActivityTimestamp);
		}

		/// <summary>
		/// Negating reverses the order: activity at 10:00 against 11:00 gives -1, times -1 is 1, so
		/// the older comment sorts after the newer one.
		/// </summary>
		int CompareDescending(FeedbackCommentViewModel commentX, FeedbackCommentViewModel commentY)
		{
			// Descending ties stay 0, as in the ascending branch.
			return commentX.RecentActivityTimestamp.CompareTo(commentY.RecentActivityTimestamp) * -1;
		}
	}

	public class ByTimestampCommentsComparer : CommentsComparerBase
	{
		public ByTimestampCommentsComparer(CommentsComparer parent)
			: base(parent)
		{
		}

		protected override void OnSortModeChanged()
		{
			base.OnSortModeChanged();

			if (SortMode == SortMode.Ascending)
			{
				mCompareTimestampsAction = CompareTimestampsAscending;
			}
			else
			{
				mCompareTimestampsAction = CompareTimestampsDescending;
			}
		}

		int CompareTimestampsAscending(FeedbackCommentViewModel commentX, FeedbackCommentViewModel commentY)
		{
			// Equal timestamps compare equal, the same tie rule as the activity comparer.
			return commentX.Timestamp.CompareTo(commentY.Timestamp);
		}

		int CompareTimestampsDescending(FeedbackCommentViewModel commentX, FeedbackCommentViewModel commentY)
		{
			return commentX.Timestamp.CompareTo(commentY.Timestamp) * -1;
		}
	}

	public class CommentsComparer : NotifyingPropertyChangeObject, IComparer
	{
		public ByTimestampCommentsComparer ByTimestampCommentsComparer { get; private set; }
		public ByActivityCommentsComparer ByUpdatedAtCommentsComparer { get; private set; }

		/// <summary>
		/// Only set through MakeCurrentSorter; Compare delegates to it for comments that no
		/// grouping rule separates.
		/// </summary>
		CommentsComparerBase mCurrentComparer;
		bool mGroupByStatus;

		public bool GroupByStatus
		{
			get
			{
				return mGroupByStatus;
			}
			set
			{
				if (mGroupByStatus == value)
				{
					return;
				}

				mGroupByStatus = value;
				OnPropertyChanged("GroupByStatus");
				OnGroupByStatusChanged();
			}
		}

		readonly EventCascadeGuard mGroupingOptionsGuard = new EventCascadeGuard();

		/// <summary>
		/// Turning status grouping on switches commenter grouping off, and that setter calls back
		/// into its own guarded handler, so both updates run inside the same guard.
		/// </summary>
		void OnGroupByStatusChanged()
		{
			mGroupingOptionsGuard.GuardAndActivate(() =>
			{
				if (GroupByStatus)
				{
					GroupByCommenter = false;
				}
				RaiseRequiresRefresh();
			});
		}

		bool mGroupByCommenter;

		public bool GroupByCommenter
		{
			get
			{
				return mGroupByCommenter;
			}

			set
			{
				if (mGroupByCommenter == value)
				{
					return;
				}

				// Turning commenter grouping on also clears status grouping through
				// OnGroupByCommenterChanged.
				mGroupByCommenter = value;
				OnPropertyChanged("GroupByCommenter");
				RaiseRequiresRefresh();

				OnGroupByCommenterChanged();
			}
		}

		void OnGroupByCommenterChanged()
		{
			mGroupingOptionsGuard.GuardAndActivate(() =>
			{
				if (GroupByCommenter)
				{
					GroupByStatus = false;
				}

				RaiseRequiresRefresh();
			});
		}

		public event EventHandler RequiresRefresh;

		public CommentsComparer()
		{
			ByTimestampCommentsComparer = new ByTimestampCommentsComparer(this);
			ByUpdatedAtCommentsComparer = new ByActivityCommentsComparer(this);
			// Descending mode is set before Activate, so the list starts with the comments that
			// have the most recent activity first.
			ByUpdatedAtCommentsComparer.SetSortMode(SortMode.Descending);
			ByUpdatedAtCommentsComparer.Activate();
		}

		public int Compare(object x, object y)
		{
			FeedbackCommentViewModel vmX = (FeedbackCommentViewModel)x;
			FeedbackCommentViewModel vmY = (FeedbackCommentViewModel)y;

			// Publishing status is the primary key; grouping and the current child comparer only
			// order comments that share it.
			if (vmX.PublishingStatus == vmY.PublishingStatus)
			{
				// Status grouping is tested before commenter grouping, so status wins if both were
				// set.
				if (GroupByStatus && vmX.Status != vmY.Status)
				{
					return vmX.Status.CompareTo(vmY.Status);
				}

				if (GroupByCommenter && vmX.Author != vmY.Author)
				{
					return NaturalSortOrder.StrCmpLogicalW(vmX.Author, vmY.Author);
				}

				return mCurrentComparer.Compare(vmX, vmY);
			}

			// When publishing statuses differ, x sorts first only if it is Added; in every other
			// case it sorts after y.
			if (vmX.PublishingStatus == CommentPublishingStatus.Added)
			{
				return -1;
			}

			return 1;
		}

		internal bool IsCurrentSorter(CommentsComparerBase comparer)
		{
			return mCurrentComparer == comparer;
		}

		internal void MakeCurrentSorter(CommentsComparerBase comparer)
		{
			// The previous child's mode is set to None so that only one comparer carries a
			// direction.
			if (mCurrentComparer != comparer)
			{
				if (mCurrentComparer != null)
				{
					mCurrentComparer.SetSortMode(SortMode.None);
				}

				mCurrentComparer = comparer;
			}

			// Raised even when the same comparer is selected again.
			RaiseRequiresRefresh();
		}

		void RaiseRequiresRefresh()
		{
			var requiresRefresh = RequiresRefresh;
			if (requiresRefresh != null)
			{
				requiresRefresh(this, EventArgs.Empty);
			}
		}
	}
}
