/*
 * Tracks the version control status of one item for the view model that holds it. It asks the
 * version control system for the item's status and writes the result, plus per-version status
 * details, back onto that view model. A refresh cancels any refresh still running and then waits
 * on a shared async lock, so refreshes run one at a time and a newer call supersedes an older one.
 * Inside the lock the item is first classified locally (no versions, missing file) and only then
 * queried remotely, with CheckingStatus shown while the query runs. Dispose cancels the pending
 * refresh.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Threading;


    /// <summary>
    /// This class just implements commonly used code for Root items and Item container viewmodel.
    /// Both types of viewmodels delegate their implementation to this class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inheritors of this class does not need IDisposabe or Dispose() pattern.")]
    internal class ItemViewModelVersionControlStatusManager : IDisposable
    {
        #region Fields
        private readonly IWorkflowsContainer mWorkflowsContainer;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IContainVersionControlStatusViewModel mViewModel;
        /// <summary>
        /// Serialises refreshes. A refresh takes its status snapshot only after the previous holder
        /// has released the lock, so the snapshot is never the transient CheckingStatus of a
        /// refresh that is about to restore its own snapshot.
        /// </summary>
        private readonly AsyncLock mVcsActionsLock = new AsyncLock();
        /// <summary>
        /// Source for the most recently started refresh. It is replaced on every call, so
        /// cancelling it reaches only the latest refresh; earlier ones were cancelled when it was
        /// created.
        /// </summary>
        private CancellationTokenSource mVersionControlActionsTokenSource;
        #endregion Fields

        #region Constructors
        public ItemViewModelVersionControlStatusManager(IContainVersionControlStatusViewModel viewModel, IWorkflowsContainer workflowsContainer, IVersionControlSystem versionControlSystem)
        {
            this.mViewModel = viewModel;
            this.mWorkflowsContainer = workflowsContainer;
            this.mVersionControlSystem = versionControlSystem;
        }
        #endregion Constructors

        #region Methods

        #region Implementation

        /// <summary>
        /// Does nothing when version control is disabled. Example with two quick calls A then B: B
        /// cancels A's token. If A is still waiting for the lock, its wait ends with
        /// OperationCanceledException, which the outer catch swallows. If A holds the lock, A
        /// restores its prior status and releases the lock, and then B runs.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The items must not go to intermediate state if exception happens.")]
        public async void RefreshVersionControStatus(IBaseItem item)
        {
            if (this.mVersionControlSystem.IsEnabled)
            {
                // Cancelled before the new source is created, so the previous refresh sees its own
                // token cancelled.
                this.CancelVersionControlActions();
                this.mVersionControlActionsTokenSource = new CancellationTokenSource();
                CancellationToken token = this.mVersionControlActionsTokenSource.Token;
                try
                {
                    using (await this.mVcsActionsLock.AcquireLockAsync(token))
                    {
                        // This status is restored if the refresh is cancelled or fails, so the
                        // item never stays at the intermediate CheckingStatus status.
                        GalleryItemVersionControlStatus statusBeforeDetectingVersionControlStatus = this.mViewModel.VersionControlStatus;
                        try
                        {
                            // An item without versions is reported as NotVersioned and its version
                            // details are emptied, without any query.
                            if (!item.HasVersions())
                            {
                                this.ClearVersionStatuses();
                                this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.NotVersioned;
                                return;
                            }

                            // Missing local content is reported without a query, and the version
                            // details list is left as it was.
                            if (item.IsFileMissingInFS)
                            {
                                this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.MissingContent;
                                return;
                            }

                            // Set only after the local checks, so those early returns never show
                            // CheckingStatus.
                            this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.CheckingStatus;

                            FileContentStatusResult statusResult = await this.mVersionControlSystem.GetFileContentStatusForItemAsync(item, token);

                            // Covers a query that completes without throwing after this refresh
                            // was superseded; its result is discarded and the earlier status
                            // restored.
                            if (token.IsCancellationRequested)
                            {
                                this.mViewModel.VersionControlStatus = statusBeforeDetectingVersionControlStatus;
                                return;
                            }

                            // The overall status is written before the version details. A null
                            // Version empties the details even when the status is a known value.
                            this.ProcessStatus(statusResult.Status);

                            IVersionDetails version = statusResult.Version;
                            if (version != null)
                            {
                                this.RefreshVersionStatuses(version);
                            }
                            else
                            {
                                this.ClearVersionStatuses();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            this.mViewModel.VersionControlStatus = statusBeforeDetectingVersionControlStatus;
                        }
                        catch (Exception)
                        {
                            // Any other failure in querying or processing also reverts to the
                            // status captured at entry; the version details are not reset here.
                            this.mViewModel.VersionControlStatus = statusBeforeDetectingVersionControlStatus;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void ClearVersionStatuses()
        {
            this.mViewModel.VersionStatuses = ImmutableArray<StatusDetails>.Empty;
        }

        /// <summary>
        /// Does nothing when no refresh source exists, so repeated calls, or Dispose before any
        /// refresh, have no effect.
        /// </summary>
        private void CancelVersionControlActions()
        {
            if (this.mVersionControlActionsTokenSource != null)
            {
                this.mVersionControlActionsTokenSource.Cancel();
                this.mVersionControlActionsTokenSource.Dispose();
                this.mVersionControlActionsTokenSource = null;
            }
        }

        /// <summary>
        /// Maps the server content status to the gallery status. A value not listed here falls back
        /// to NotVersioned.
        /// </summary>
        private void ProcessStatus(FileContentStatus status)
        {
            switch (status)
            {
                case FileContentStatus.MissingContent:
                    this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.MissingContent;
                    break;

                case FileContentStatus.OlderVersion:
                    this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.OlderVersion;
                    break;

                case FileContentStatus.ContentModified:
                    this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.ContentModified;
                    break;

                case FileContentStatus.LatestVersion:
                    this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.LatestVersion;
                    break;

                default:
                    this.mViewModel.VersionControlStatus = GalleryItemVersionControlStatus.NotVersioned;
                    break;
            }
        }

        /// <summary>
        /// Each status becomes a details entry, using the ordering priority the workflows container
        /// gives for that status, in the order the version lists them. With no statuses, the list
        /// is emptied only if it currently holds entries, so an already empty list is not
        /// reassigned.
        /// </summary>
        private void RefreshVersionStatuses(IVersionDetails version)
        {
            var statuses = version.Statuses;

            if (statuses.Any())
            {
                this.mViewModel.VersionStatuses = statuses
                    .Select(s => s.CreateDetails(this.mWorkflowsContainer.GetWorkflowOrderingPriorityForStatus(s)))
                    .ToArray();
            }
            else
            {
                if (this.mViewModel.VersionStatuses.Any())
                {
                    this.ClearVersionStatuses();
                }
            }
        }

        #endregion Implementation

        #region IDisposable Implementation

        /// <summary>
        /// Cancels any running refresh, so that refresh restores its prior status instead of
        /// applying a result.
        /// </summary>
        public void Dispose()
        {
            this.CancelVersionControlActions();

            // and to prevent finalization
            System.GC.SuppressFinalize(this);
        }

        #endregion IDisposable Implementation
        #endregion
    }
}
