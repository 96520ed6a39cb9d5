/*
 * Carries the finished markup to MarkupCreated handlers; the create operations pass their
 * CurrentMarkup.
 */
using System;

namespace Connecter.Components.Feedback {
	public class MarkupCreatedEventArgs : EventArgs {
		public VisualMarkup VisualMarkup { get; private set; }

		public MarkupCreatedEventArgs(VisualMarkup visualMarkup) {
			VisualMarkup = visualMarkup;
		}
	}
}
