namespace Connecter.ViewModels
{
	using System.Collections;

	using Connecter.Components.Feedback;

	/// <summary>
	/// Puts video-frame contexts first, ordered by frame timestamp; the others follow in no defined
	/// order.
	/// </summary>
	public class FeedbackContextsComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			var vmX = (FeedbackContextViewModel)x;
			var vmY = (FeedbackContextViewModel)y;
			if (vmX.IsVideoFrameContext)
			{
				if (vmY.IsVideoFrameContext)
				{
					return vmX.FeedbackContext.VideoFrameTimestamp().CompareTo(vmY.FeedbackContext.VideoFrameTimestamp());
				}
				return -1;
			}
			// Two non-video contexts compare as equal, so their relative order is not defined.
			if (!vmY.IsVideoFrameContext)
			{
				return 0;
			}
			return 1;
		}
	}
}
