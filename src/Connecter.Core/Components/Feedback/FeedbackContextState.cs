/*
 * Holds the thumbnail and text shown for one feedback context; the constructor sets all three
 * values and outside code can only read them.
 */
using System.Windows.Media.Imaging;

namespace Connecter.Components.Feedback
{
	public class FeedbackContextState
	{
		public IFeedbackContext FeedbackContext { get; private set; }
		public BitmapSource Thumbnail { get; private set; }
		public string Text { get; private set; }

		public FeedbackContextState(IFeedbackContext feedbackContext, BitmapSource thumbnail, string text)
		{
			this.FeedbackContext = feedbackContext;
			this.Thumbnail = thumbnail;
			this.Text = text;
		}
	}
}
