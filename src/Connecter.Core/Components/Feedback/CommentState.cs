/*
 * Holds one feedback comment as it stands while being edited: the comment, its draft text, the
 * draft of a new reply, the state of each existing reply, its markups, connecter paths, undo
 * history and an unsaved-changes flag. The constructor sets every property, and the setters are
 * private, so nothing outside this class can reassign them.
 */
using Connecter.UndoRedo;
using System.Collections.Generic;

namespace Connecter.Components.Feedback
{
	public class CommentState
	{
		public IFeedbackContext FeedbackContext { get; private set; }
		public FeedbackComment Comment { get; private set; }
		public string Text { get; private set; }
		public ReplyState NewReplyState { get; private set; }
		public UndoHistory UndoHistory { get; private set; }
		/// <summary>
		/// The sequences are kept as the references passed in, so later changes to the caller's
		/// collections show through here.
		/// </summary>
		public IEnumerable<ReplyState> ReplyStates { get; private set; }
		public IEnumerable<VisualMarkup> Markups { get; private set; }
		public IEnumerable<FeedbackConnecterPath> ConnecterPaths { get; private set; }
		public bool HasUnsavedChanges { get; private set; }

		public CommentState(IFeedbackContext feedbackContext,
			FeedbackComment comment,
			string text,
			ReplyState newReplyState,
			IEnumerable<ReplyState> replyStates,
			IEnumerable<VisualMarkup> markups,
			IEnumerable<FeedbackConnecterPath> connecterPaths,
			UndoHistory undoHistory,
			bool hasUnsavedChanges)
		{
			this.FeedbackContext = feedbackContext;
			this.Comment = comment;
			this.Text = text;
			this.NewReplyState = newReplyState;
			this.ReplyStates = replyStates;
			this.Markups = markups;
			this.ConnecterPaths = connecterPaths;
			this.HasUnsavedChanges = hasUnsavedChanges;
			this.UndoHistory = undoHistory;
		}
	}
}
