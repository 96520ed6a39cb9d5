/*
 * Keeps a shared WorkflowsContainer filled with the workflows that the server reports for the
 * active hosted teamwork workspace. Loading and refreshing both run under one async lock, so their
 * updates to the container never interleave. A load falls back to an empty container when there is
 * no hosted workspace or the server call throws, and it logs how long it took either way. A
 * refresh lets errors escape and does nothing without a hosted workspace. Workflows with no
 * statuses are dropped before they reach the container.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using Connecter.Threading;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    /// <summary>
    /// MEF exports one shared instance, so every importer sees the same container and lock.
    /// </summary>
    [Export(typeof(IWorkflowsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class WorkflowsManager : IWorkflowsManager
    {
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        private readonly IConnecterAppApi mConnecterAppApi;
        private readonly WorkflowsContainer mWorkflowContainer;
        private readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;

        [ImportingConstructor]
        public WorkflowsManager(IConnecterAppApi connecterAppApi, ISettingsManager settingsManager, WorkflowsContainer workflowContainer)
        {
            mConnecterAppApi = connecterAppApi;
            mWorkflowContainer = workflowContainer;
            // The "as" cast leaves this null when the active workspace is not a hosted teamwork
            // workspace, and that null switches off all server access here.
            mHostedTeamworkWorkspace = settingsManager.ActiveWorkspace as IHostedTeamworkWorkspace;
        }

        public bool SupportsWorkflows
        {
            get { return mHostedTeamworkWorkspace != null; }
        }

        public async Task LoadWorkflowsAsync()
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // This is the same lock RefreshWorkflowsAsync takes, so a load and a refresh run
                // one after the other.
                using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    if (mHostedTeamworkWorkspace == null)
                    {
                        LoadEmptyWorkflows();
                    }
                    else
                    {
                        try
                        {
                            IEnumerable<Workflow> workflows = await GetWorkflowsFromServerAsync().ConfigureAwait(false);
                            mWorkflowContainer.Load(workflows);
                        }
                        catch (Exception ex)
                        {
                            // The container is still given an empty list, so it counts as loaded
                            // even though the server call failed.
                            LoadEmptyWorkflows();
                            Log.Error(ex, "Error while loading workflows");
                        }
                    }
                }
            }
            finally
            {
                sw.Stop();
                // This runs in the finally block, so the time is logged on failure too.
                LogTotalLoadTime(sw.Elapsed);
            }
        }

        public async Task RefreshWorkflowsAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                if (mHostedTeamworkWorkspace != null)
                {
                    var workflows = await GetWorkflowsFromServerAsync().ConfigureAwait(false);
                    // Clear comes only after the fetch has finished, so a fetch that throws leaves
                    // the old workflows in place.
                    mWorkflowContainer.Clear();
                    mWorkflowContainer.Add(workflows);
                }
            }
        }

        private async Task<IEnumerable<Workflow>> GetWorkflowsFromServerAsync()
        {
            var workflows = await mConnecterAppApi.GetWorkflowsAsync(mHostedTeamworkWorkspace).ConfigureAwait(false);
            // A workflow whose Statuses is empty is filtered out; ToArray runs the filter once,
            // here, while the lock is held.
            return workflows.Where(w => w.Statuses.Any()).ToArray();
        }

        private void LoadEmptyWorkflows()
        {
            mWorkflowContainer.Load(Enumerable.Empty<Workflow>());
        }

        private void LogTotalLoadTime(TimeSpan loadTime)
        {
            // Logging runs on a pool thread, and WorkflowsCount is read when that task runs, not
            // when the load finished.
            Task.Run(() =>
            {
                Log.Info("[Workspace load] Workflows total load time: {0}. Loaded workflows: {1}", loadTime,
                             mWorkflowContainer.WorkflowsCount);
            });
        }
    }
}
