/*
 * Holds one reply as it stands while being edited: the reply, its draft text, its connecter paths
 * and whether it has unsaved changes, all set only by the constructor.
 */
using System.Collections.Generic;

namespace Connecter.Components.Feedback
{
	public class ReplyState
	{
		public FeedbackReply Reply { get; private set; }
		public string Text { get; private set; }
		public IEnumerable<FeedbackConnecterPath> ConnecterPaths { get; private set; }
		public bool HasUnsavedChanges { get; private set; }

		public ReplyState(FeedbackReply reply, string text, IEnumerable<FeedbackConnecterPath> connecterPaths, bool hasUnsavedChanges)
		{
			this.Reply = reply;
			this.Text = text;
			this.ConnecterPaths = connecterPaths;
			this.HasUnsavedChanges = hasUnsavedChanges;
		}
	}
}
