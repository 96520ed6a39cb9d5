/*
 * Bundles an icon ID, an operation text and a feedback text; the constructor takes the operation
 * text before the feedback text.
 */
namespace Connecter.ViewModels
{
	public class DropFeedbackInfo
	{
		public string IconID
		{
			get;
			set;
		}

		public string DropFeedbackText
		{
			get;
			set;
		}

		public string DropFeedbackOperationText
		{
			get;
			set;
		}

		public DropFeedbackInfo( string iconID, string dropFeedbackOperationText, string dropFeedbackText )
		{
			this.IconID = iconID;
			this.DropFeedbackOperationText = dropFeedbackOperationText;
			this.DropFeedbackText = dropFeedbackText;
		}
	}
}
