/*
 * Builds the rows of a ParameterSet that show a version's activity history and comments. Each
 * activity becomes a group of labelled parameters: date, member, then an action, status or comment
 * row. Activities are taken newest first, and an ordering counter passed by ref keeps row
 * priorities rising across every activity added in one pass. Comment activities are looked up by
 * GUID in a supplied dictionary. A comment that can still be updated gets an editable descriptor
 * whose name embeds its GUID, and the boolean results report whether any such row was added. The
 * descriptor helpers at the end recognise new-comment and update-comment descriptors and recover
 * the GUID from the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.UI.Items
{
	internal static class ParameterService
	{
		#region Constants and Fields

		/// <summary>
		/// Name of the blank new-comment field; IsNewComment compares against it exactly.
		/// </summary>
		private const string NewCommentDescriptorName = "EditableComment";

		/// <summary>
		/// Prefix of update-comment descriptor names, laid out as prefix, underscore, GUID;
		/// IsUpdateComment and GetCommentGuid depend on this layout matching
		/// AddUpdateCommentParameter.
		/// </summary>
		private const string UpdateCommentDesriptorName = "UpdateComment";

		#endregion Constants and Fields

		#region Public Methods and Operators

		/// <summary>
		/// Adds one comment's rows in a new group keyed by index, with priorities starting at 0;
		/// returns true only when the comment was added as editable.
		/// </summary>
		public static bool AddCommentParams(
			this ParameterSet parameterSet,
			IComment comment,
			int index,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			var parameterOrderingPriority = 0;
			var group = new GroupDescription(index);

			return AddParameters(parameterSet, comment, index, ref parameterOrderingPriority, group, publisher, parameterUpdateTimespan, showSeparator);
		}

		/// <summary>
		/// Puts each activity in its own group: index rises by one per activity, even for ones that
		/// add no rows, while orderingIndex keeps climbing across groups. For a newest comment
		/// followed by a status change, group 0 gets priorities 0–2 and group 1 gets 3–6.
		/// </summary>
		public static bool AddActivityHistoryParams(
			this ParameterSet parameterSet,
			IEnumerable<VersionActivity> activityHistory,
			IReadOnlyDictionary<Guid, IComment> comments,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			var hasEditableComment = false;
			var index = 0;
			var orderingIndex = 0;
			// OrderByDescending is a stable sort, so activities with equal timestamps keep their
			// input order.
			foreach (var activity in activityHistory.OrderByDescending(e => e.Timestamp))
			{
				if (
					parameterSet.AddActivityParams(
						activity,
						comments,
						index++,
						ref orderingIndex,
						publisher,
						parameterUpdateTimespan,
						showSeparator))
				{
					// Never reset, so a single editable comment anywhere makes the whole result
					// true.
					hasEditableComment = true;
				}
			}
			return hasEditableComment;
		}

		/// <summary>
		/// Places every activity into the one supplied group, with priorities continuing across
		/// them; whether any comment was editable is discarded.
		/// </summary>
		public static void AddActivityHistoryParams(
			this ParameterSet parameterSet,
			IEnumerable<VersionActivity> activityHistory,
			IReadOnlyDictionary<Guid, IComment> comments,
			GroupDescription group,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			var orderingIndex = 0;
			foreach (var activity in activityHistory.OrderByDescending(e => e.Timestamp))
			{
				parameterSet.AddActivityParams(
					activity,
					comments,
					group,
					ref orderingIndex,
					publisher,
					parameterUpdateTimespan,
					showSeparator);
			}
		}

		/// <summary>
		/// Passes index 0, which only matters if group is null; then a GroupDescription(0) is
		/// created for this activity.
		/// </summary>
		public static void AddActivityParams(
			this ParameterSet parameterSet,
			VersionActivity activity,
			IReadOnlyDictionary<Guid, IComment> comments,
			GroupDescription group,
			ref int parameterOrderingPriority,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			parameterSet.AddActivityParams(
				activity,
				comments,
				0,
				ref parameterOrderingPriority,
				group,
				publisher,
				parameterUpdateTimespan,
				showSeparator);
		}

		/// <summary>
		/// Passes a null group so the final overload creates GroupDescription(index) for this
		/// activity.
		/// </summary>
		public static bool AddActivityParams(
			this ParameterSet parameterSet,
			VersionActivity activity,
			IReadOnlyDictionary<Guid, IComment> comments,
			int index,
			ref int parameterOrderingPriority,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			return parameterSet.AddActivityParams(
				activity,
				comments,
				index,
				ref parameterOrderingPriority,
				null,
				publisher,
				parameterUpdateTimespan,
				showSeparator);
		}

		/// <summary>
		/// Dispatches on the runtime type of activity.Event; only the comment-added branch can
		/// return true. Unrecognised event types add nothing and leave the ordering counter
		/// unchanged.
		/// </summary>
		public static bool AddActivityParams(
			this ParameterSet parameterSet,
			VersionActivity activity,
			IReadOnlyDictionary<Guid, IComment> comments,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			// Comment events carry only a GUID, so the comment text and author must come from the
			// dictionary.
			var commentEvent = activity.Event as ItemVersionCommentAddedWorkspaceEvent;
			if (commentEvent != null)
			{
				var commentGuid = commentEvent.CommentGuid;
				IComment comment = null;
				// A GUID missing from the dictionary adds no rows and falls through to return
				// false.
				if (comments.TryGetValue(commentGuid, out comment))
				{
					return parameterSet.AddParameters(comment, index, ref parameterOrderingPriority, group, publisher, parameterUpdateTimespan, showSeparator);
				}
			}
			else if (activity.Event is ItemVersionStatusesChangedWorkspaceEvent)
			{
				// Status and variant events are never editable, so these branches add rows and
				// still return false.
				parameterSet.AddParameters((ItemVersionStatusesChangedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionStatusRemovedWorkspaceEvent)
			{
				parameterSet.AddParameters((ItemVersionStatusRemovedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionVariantAddedWorkspaceEvent)
			{
				AddParameters(parameterSet, (ItemVersionVariantAddedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionVariantRemovedWorkspaceEvent)
			{
				AddParameters(parameterSet, (ItemVersionVariantRemovedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionFeedbackCommentAddedWorkspaceEvent)
			{
				AddParameters(parameterSet, (ItemVersionFeedbackCommentAddedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionFeedbackCommentReplyAddedWorkspaceEvent)
			{
				AddParameters(parameterSet, (ItemVersionFeedbackCommentReplyAddedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			else if (activity.Event is ItemVersionFeedbackCommentStatusChangedWorkspaceEvent)
			{
				AddParameters(parameterSet, (ItemVersionFeedbackCommentStatusChangedWorkspaceEvent)activity.Event, index, ref parameterOrderingPriority, group, showSeparator);
			}
			// Reached by every non-comment event and by comments not found in the dictionary.
			return false;
		}

		/// <summary>
		/// Adds date and author rows, then either an editable or a read-only comment row, consuming
		/// three priorities in either case.
		/// </summary>
		public static bool AddParameters(
			this ParameterSet parameterSet,
			IComment comment,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			VersionPublisher publisher,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			// A null group gives this item its own group; a supplied group is shared with whatever
			// else the caller adds to it.
			var groupToUse = group == null ? new GroupDescription(index) : group;

			// add parameters
			parameterSet.AddDateParameter(comment.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(comment.Author.Name, groupToUse, parameterOrderingPriority++);
			// CanUpdate decides from the publisher and the allowed update window whether the
			// comment is still editable.
			if (comment.CanUpdate(publisher, parameterUpdateTimespan))
			{
				parameterSet.AddUpdateCommentParameter(comment, parameterOrderingPriority++, groupToUse, parameterUpdateTimespan, showSeparator);
				// Signals the caller that the set now holds an editable comment, whose descriptor
				// name carries the comment GUID.
				return true;

			}

			parameterSet.AddReadOnlyComment(comment, parameterOrderingPriority++, groupToUse, showSeparator);
			return false;
		}

		/// <summary>
		/// Adds the comment text as a read-only "Comment:" field; the priority is taken by value,
		/// so the caller advances its own counter.
		/// </summary>
		public static void AddReadOnlyComment(this ParameterSet parameterSet, IComment comment, int parameterOrderingPriority, GroupDescription groupToUse, bool showSeparator)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Comment(
					"Comment",
					"Comment:",
					groupToUse,
					ParamUIMode.ReadOnly,
					parameterOrderingPriority++,
					showSeparator),
				comment.Text);
		}

		/// <summary>
		/// A status change adds four rows: date, publisher, status name and a colour label built
		/// from the same status details.
		/// </summary>
		public static void AddParameters(
			this ParameterSet parameterSet,
			ItemVersionStatusesChangedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			// add parameters
			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Publisher.Name, groupToUse, parameterOrderingPriority++);
			// The name row never takes a separator, so a separator, if requested, comes after the
			// colour label and ends the group.
			parameterSet.AddStatusNameParameter(evnt.StatusDetails.Name, groupToUse, parameterOrderingPriority++, showSeparator: false);
			// The Status from CreateStatus supplies the descriptor name (its WorkflowName) and the
			// shown value (its Color).
			parameterSet.AddColorLabelParam(evnt.StatusDetails.CreateStatus(), groupToUse, parameterOrderingPriority++, showSeparator);
		}

		/// <summary>
		/// A removed status is shown with the fixed status name "None" and no colour row, so the
		/// separator goes on that name row.
		/// </summary>
		public static void AddParameters(
			this ParameterSet parameterSet,
			ItemVersionStatusRemovedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			// add parameters
			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Publisher.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddStatusNameParameter("None", groupToUse, parameterOrderingPriority++, showSeparator);
		}

		/// <summary>
		/// Variant and feedback overloads are plain static methods, called with explicit arguments;
		/// each adds date, person and a fixed action text.
		/// </summary>
		public static void AddParameters(
			ParameterSet parameterSet,
			ItemVersionVariantAddedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Publisher.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddActionParameter("Variant added", groupToUse, parameterOrderingPriority++, showSeparator);
		}

		public static void AddParameters(
			ParameterSet parameterSet,
			ItemVersionVariantRemovedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Publisher.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddActionParameter("Variant removed", groupToUse, parameterOrderingPriority++, showSeparator);
		}

		/// <summary>
		/// Feedback comment events identify the person by Author, while status-changed feedback
		/// events use User.
		/// </summary>
		public static void AddParameters(
			ParameterSet parameterSet,
			ItemVersionFeedbackCommentAddedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Author.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddActionParameter("Commented in Feedback", groupToUse, parameterOrderingPriority++, showSeparator);
		}

		public static void AddParameters(ParameterSet parameterSet,
			ItemVersionFeedbackCommentStatusChangedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.User.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddActionParameter(
				"Changed comment status in Feedback",
				groupToUse,
				parameterOrderingPriority++,
				showSeparator);
		}

		public static void AddParameters(
			ParameterSet parameterSet,
			ItemVersionFeedbackCommentReplyAddedWorkspaceEvent evnt,
			int index,
			ref int parameterOrderingPriority,
			GroupDescription group,
			bool showSeparator)
		{
			var groupToUse = group == null ? new GroupDescription(index) : group;

			parameterSet.AddDateParameter(evnt.Timestamp, groupToUse, parameterOrderingPriority++);
			parameterSet.AddMemberParameter(evnt.Author.Name, groupToUse, parameterOrderingPriority++);
			parameterSet.AddActionParameter("Replied in Feedback", groupToUse, parameterOrderingPriority++, showSeparator);
		}

		/// <summary>
		/// Read-only-style label showing "None" under "Current status:", with no separator.
		/// </summary>
		public static void AddNoneTextStatusParameter(this ParameterSet mParameterSet, GroupDescription group, int parameterOrderingPriority)
		{
			mParameterSet.Add(
				ParameterDescriptorFactory.Label("Text", "Current status:", group, parameterOrderingPriority, false),
				"None");
		}

		/// <summary>
		/// Editable status picker labelled "Change to:", named by the status's workflow name and
		/// holding the status itself as its value.
		/// </summary>
		public static void AddStatusEnumParam(this ParameterSet parameterSet, StatusEnumValue status, GroupDescription group, int parameterOrderingPriority)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Status(status.WorkflowName, "Change to:", group, parameterOrderingPriority),
				status);
		}

		/// <summary>
		/// Same descriptor as AddStatusEnumParam but in read-only mode and labelled "Current
		/// status:".
		/// </summary>
		public static void AddReadOnlyStatusEnumParam(this ParameterSet parameterSet, StatusEnumValue status, GroupDescription group, int parameterOrderingPriority)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Status(status.WorkflowName, "Current status:", group, ParamUIMode.ReadOnly, parameterOrderingPriority),
				status);
		}

		/// <summary>
		/// The workflow name serves as both the descriptor name and the displayed value.
		/// </summary>
		public static void AddWorkflowParameter(this ParameterSet parameterSet, string name, GroupDescription group, int parameterOrderingPriority)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Label(
					name,
					"Workflow:",
					group,
					parameterOrderingPriority,
					false),
				name);
		}

		public static void AddStatusNameParameter(this ParameterSet parameterSet, string statusName, GroupDescription group, int parameterOrderingPriority, bool showSeparator)
		{
			parameterSet.Add(ParameterDescriptorFactory.Label("Status", "Status:", group, parameterOrderingPriority, showSeparator), statusName);
		}

		/// <summary>
		/// Every action row shares the descriptor name "Action"; only the value text differs.
		/// </summary>
		private static void AddActionParameter(this ParameterSet parameterSet, string name, GroupDescription group, int parameterOrderingPriority, bool showSeparator)
		{
			parameterSet.Add(ParameterDescriptorFactory.Label("Action", "Action:", group, parameterOrderingPriority, showSeparator), name);
		}

		/// <summary>
		/// The group is built from the priority, so the new comment's group key equals its
		/// priority; the field starts empty.
		/// </summary>
		public static void AddEditableCommentParameter(this ParameterSet parameterSet, int parameterOrderingPriority)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Comment(
					NewCommentDescriptorName,
					"Comment:",
					new GroupDescription(parameterOrderingPriority),
					parameterOrderingPriority,
					false),
				string.Empty);
		}

		/// <summary>
		/// Name becomes e.g. "UpdateComment_" followed by the GUID, so GetCommentGuid can later map
		/// an edited field back to its comment; the caption appends the remaining edit time.
		/// </summary>
		public static void AddUpdateCommentParameter(
			this ParameterSet parameterSet,
			IComment comment,
			int parameterOrderingPriority,
			GroupDescription groupToUse,
			TimeSpan parameterUpdateTimespan,
			bool showSeparator)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Comment(
					string.Format("{0}_{1}", UpdateCommentDesriptorName, comment.Guid),
					string.Format("Comment:{0}", FormatRemainingPeriod(comment.GetRemainingUpdatePeriod(parameterUpdateTimespan))),
					groupToUse,
					parameterOrderingPriority,
					false),
				comment.Text);
		}

		/// <summary>
		/// Colour label with an empty caption, named by the status's workflow name and holding its
		/// colour.
		/// </summary>
		public static void AddColorLabelParam(this ParameterSet parameterSet, Status status, GroupDescription group, int parameterOrderingPriority, bool showSeparator)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.ColorLabel(
					status.WorkflowName,
					string.Empty,
					group,
					parameterOrderingPriority,
					showSeparator),
				status.Color);
		}

		public static void AddMemberParameter(this ParameterSet parameterSet, string name, GroupDescription group, int parameterOrderingPriority)
		{
			parameterSet.Add(ParameterDescriptorFactory.Label("Member", "Member:", group, parameterOrderingPriority, false), name);
		}

		/// <summary>
		/// The timestamp is converted to local time before formatting.
		/// </summary>
		public static void AddDateParameter(this ParameterSet parameterSet, DateTime timestamp, GroupDescription group, int parameterOrderingPriority)
		{
			parameterSet.Add(
				ParameterDescriptorFactory.Label("Date", "Date:", group, parameterOrderingPriority, false),
				DateTimeFormatter.Format(timestamp.ToLocalTime()));
		}

		/// <summary>
		/// True only for the descriptor made by AddEditableCommentParameter.
		/// </summary>
		public static bool IsNewComment(this ParameterDescriptor descriptor)
		{
			return descriptor.Name == NewCommentDescriptorName;
		}

		/// <summary>
		/// Prefix test, so any name that begins with the update prefix passes.
		/// </summary>
		public static bool IsUpdateComment(this ParameterDescriptor descriptor)
		{
			return descriptor.Name.StartsWith(UpdateCommentDesriptorName);
		}

		/// <summary>
		/// Skips the prefix plus its underscore and parses the rest as a GUID; call only on names
		/// built by AddUpdateCommentParameter, since a name of just the prefix makes Substring
		/// throw.
		/// </summary>
		public static Guid GetCommentGuid(this ParameterDescriptor descriptor)
		{
			return descriptor.Name.Substring(UpdateCommentDesriptorName.Length + 1).ToGuid();
		}

		/// <summary>
		/// Reads only the Minutes and Seconds components, not hours or total time, and adds one so
		/// partial minutes round up: 4 min 30 s gives "5 min left", 3 min 0 s gives "4 min left",
		/// and zero or negative spans give an empty string.
		/// </summary>
		private static string FormatRemainingPeriod(TimeSpan timeSpan)
		{
			if (timeSpan.Minutes > 0 || timeSpan.Seconds > 0)
			{
				return string.Format("\n({0} min left to edit)", timeSpan.Minutes + 1);
			}
			return string.Empty;
		}

		#endregion Public Methods and Operators
	}
}
