/*
 * Context-menu command that opens the feedback window for the target item, offered only while
 * internal features are enabled and at most one item is selected. Composition supplies the
 * feedback tools suite to the constructor; GetStatus decides visibility and OnExecute passes the
 * item to the suite.
 */
using Connecter.Components.Feedback;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Action to open the feedback window
    /// </summary>
    internal class OpenFeedback : ItemsContextMenuCommandBase
    {
        private const string Title = "(INT) Feedback";

        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;

        public override string ID { get { return "Feedback"; } }

        /// <summary>
        /// Uses the largest double, so no command can carry a higher ordering priority than this
        /// one.
        /// </summary>
        public override double OrderingPriority { get { return double.MaxValue; } }

        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.Feedback; } }

        [System.ComponentModel.Composition.ImportingConstructor]
        public OpenFeedback(IFeedbackToolsSuite feedbackToolsSuite)
            : base(
                CommandShortcuts.OpenFeedback)
        {
            mFeedbackToolsSuite = feedbackToolsSuite;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The internal-features check comes first, so the selection size matters only when
            // internal features are on.
            if (!InternalFeaturesState.AreInternalFeaturesEnabled) { return CommandStatus.NotAvailable; }

            // Zero or one selected item enables the command under Title; for example, a Count of 2
            // gives NotAvailable.
            return (ctx.SelectedItems.Count <= 1)
                ? CommandStatus.Enabled(Title)
                : CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Feedback opens for ctx.Target.Item, not for the selection list that GetStatus
            // counted.
            mFeedbackToolsSuite.OpenFeedbackAsync(FeedbackTarget.ForItem(ctx.Target.Item));
        }
    }
}
