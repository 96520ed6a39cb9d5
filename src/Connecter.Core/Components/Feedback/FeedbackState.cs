/*
 * Holds the whole feedback view in one object: the target, the current context, the asset and
 * feedback context entries, each comment's state and whether the contexts panel is collapsed.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.UndoRedo;

namespace Connecter.Components.Feedback
{
	public class FeedbackState
	{
		/// <summary>
		/// Target and IsContextsPanelInCollapsedMode have public setters, unlike the other
		/// properties, so they can be changed on an existing instance.
		/// </summary>
		public FeedbackTarget Target { get; set; }
		public bool IsContextsPanelInCollapsedMode { get; set; }
		public IFeedbackContext CurrentContext { get; private set; }
		public IEnumerable<FeedbackContextState> AssetContexts { get; private set; }
		public IEnumerable<FeedbackContextState> FeedbackContexts { get; private set; }
		public IEnumerable<CommentState> CommentStates { get; private set; }

		/// <summary>
		/// The parameter named context fills Target, not CurrentContext.
		/// </summary>
		public FeedbackState(FeedbackTarget context,
			IFeedbackContext currentContext, 
			IEnumerable<FeedbackContextState> assetContexts, 
			IEnumerable<FeedbackContextState> feedbackContexts, 
			IEnumerable<CommentState> commentStates,
			bool isContextsPanelInCollapsedMode)
		{
			this.Target = context;
			this.CurrentContext = currentContext;
			this.AssetContexts = assetContexts;
			this.FeedbackContexts = feedbackContexts;
			this.CommentStates = commentStates;
			this.IsContextsPanelInCollapsedMode = isContextsPanelInCollapsedMode;
		}
	}
}
