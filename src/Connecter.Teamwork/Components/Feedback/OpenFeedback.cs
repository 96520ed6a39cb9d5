/*
 * Items context menu command with ID Feedback that opens the feedback tools for the command's
 * target item; its maximum ordering priority places it after every command with a lower priority.
 */
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Components.Feedback
{
	class OpenFeedback : ItemsContextMenuCommandBase
	{
		public override string ID => "Feedback";
		public override double OrderingPriority => double.MaxValue;

		public override ItemsContextMenuCommandType CommandType => 
			ItemsContextMenuCommandType.Feedback |
			ItemsContextMenuCommandType.Feedback;

		public OpenFeedback(IFeedbackToolsSuite feedbackToolsSuite) : base(CommandShortcuts.OpenFeedback)
		{
			mFeedbackToolsSuite = feedbackToolsSuite;
		}
		
		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			// Enabled only when zero or one item is selected and no feedback tool is already
			// visible; otherwise the status is NotAvailable.
			return ctx.SelectedItems.Count <= 1 && !mFeedbackToolsSuite.HasVisibleTools() ?
				CommandStatus.Enabled(ID) :
				CommandStatus.NotAvailable;
		}

		protected override void OnExecute(ItemsContextMenuCommandContext ctx) 
			=> mFeedbackToolsSuite.OpenFeedbackAsync(FeedbackTarget.ForItem(ctx.Target.Item));

		readonly IFeedbackToolsSuite mFeedbackToolsSuite;
	}
}
