/*
 * Runs at startup to wire the feedback feature into the application. It registers JSON converters
 * for feedback contexts, context sources and markup with the shared serializer. When the active
 * workspace is hosted Teamwork, it also adds an open-feedback command to the items context menu.
 * Execute registers the menu command first and the converters second, and neither step depends on
 * the other.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Model.Items;
using Connecter.Teamwork;
using Newtonsoft.Json;

namespace Connecter.Components.Feedback
{
    [Export(typeof (IInitializationAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FeedbackInitializationAction : IInitializationAction
    {
        #region Private fields

        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IItemsContextMenuService mItemsContextMenuService;

        #endregion

        #region IOrderable

        /// <summary>
        /// Returns the largest double, so no other initialization action can report a higher
        /// priority; where that places this action depends on how the host orders actions.
        /// </summary>
        public double OrderingPriority
        {
            get { return double.MaxValue; }
        }

        #endregion

        #region Constructor

        [ImportingConstructor]
        public FeedbackInitializationAction(IFeedbackToolsSuite feedbackToolsSuite, ITeamworkModuleState teamworkModuleState, IItemsContextMenuService itemsContextMenuService)
        {
            mFeedbackToolsSuite = feedbackToolsSuite;
            mTeamworkModuleState = teamworkModuleState;
            mItemsContextMenuService = itemsContextMenuService;
        }

        #endregion

        #region IInitializationAction

        public void Execute()
        {
            RegisterContextMenuCommand();
            RegisterConverters();
        }

        #endregion

        #region Private methods

        private static void RegisterConverters()
        {
            JSONSerializer.RegisterConverters(new FeedbackContextConverter(), new FeedbackContextSourceConverter(), new MarkupConverter());
        }

        private void RegisterContextMenuCommand()
        {
            // With no active workspace, or a workspace of another type, no command is registered,
            // but Execute still registers the converters.
            if (mTeamworkModuleState.ActiveWorkspace != null && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                // The task returned by RegisterCommandAsync is not awaited, so Execute does not
                // wait for the registration to finish.
                mItemsContextMenuService.RegisterCommandAsync(new OpenFeedback(mFeedbackToolsSuite));
            }
        }

        #endregion
    }
}
