/*
 * Recomputes an item's HasFeedback flag. A workspace query asks the feedback-contexts data
 * provider whether any contexts exist for the item's ID, and the answer is written back onto the
 * item taken from the params object. The flag is assigned only after the awaited query returns, so
 * a query that throws leaves the item untouched.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class RefreshHasFeedbackPropertyForItemAction : IExecutableAction
    {
        #region  Inputs

        private BaseItem Item { get { return mParams.Item; } }

        #endregion

        #region Constructors

        public RefreshHasFeedbackPropertyForItemAction(IWorkspaceServiceProvider workspaceServiceProvider, RefreshHasFeedbackPropertyForItemActionParams prms)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mParams = prms;
        }

        #endregion

        #region Public Methods

        public async Task ExecuteAsync()
        {
            var hasFeedback = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(HasContextsForItem).ConfigureAwait(false);

            // Because of ConfigureAwait(false), this assignment may run off the caller's
            // synchronization context, on whichever thread completed the query.
            Item.HasFeedback = hasFeedback;
        }

        #endregion

        #region Private Methods

        private bool HasContextsForItem(IWorkspaceQueryContext ctx)
        {
            return ctx.ItemFeedbackContextsDataProvider().HasContextsForItem(Item.ID);
        }

        #endregion

        #region Data Members

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RefreshHasFeedbackPropertyForItemActionParams mParams;

        #endregion
    }
}
