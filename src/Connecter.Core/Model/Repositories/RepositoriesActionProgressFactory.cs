/*
 * Creates a progress object that marks repository tree views as busy and deleting while
 * repositories are removed. Three callbacks close over the same views sequence. One flags every
 * view at the start, one clears the flags on the view whose repository just finished, and one
 * clears every view after success. They are passed as onStarted, onFinishedAfterSuccess, null,
 * onAfterItemFinished.
 */
using System.Collections.Generic;
using System.Linq;

using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.Model.Repositories
{
    public static class RepositoriesActionProgressFactory
    {
        public static IActionProgress<IRepository> CreateRemovingRepositoriesActionProgress(
            IEnumerable<IRepositoryTreeNodeView> views)
        {
            // Is called before the action starts.
            System.Action onStarted = () =>
                {
                    foreach (var view in views)
                    {
                        view.SetIsBusy(true);
                        view.SetIsDeleting(true, true);
                    }
                };

            // Is called when the action finished.
            System.Action<IRepository> onAfterItemFinished = (repo) =>
                {
                    // Matching uses reference identity, not equality, so the finished repository
                    // must be the very instance a view holds. If no view matches, nothing changes.
                    var view = views.FirstOrDefault(v =>
                        object.ReferenceEquals(v.Repository, repo));
                    if (view != null)
                    {
                        view.SetIsBusy(false);
                        view.SetIsDeleting(false, true);
                    }
                };

            // Is called when the action is done.
            System.Action onFinishedAfterSuccess = () =>
                {
                    foreach (var view in views)
                    {
                        view.SetIsBusy(false);
                        view.SetIsDeleting(false, true);
                    }
                };

            return new DelegateActionProgress<IRepository>(
                onStarted,
                onFinishedAfterSuccess,
                null,
                onAfterItemFinished);
        }
    }
}
