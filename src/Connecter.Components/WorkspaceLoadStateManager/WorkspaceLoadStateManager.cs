/*
 * Starts the workspace's initial data loads at startup and reports how they went. LoadData
 * launches repository loading and a tags-then-items chain, along with workflows, collections and
 * dynamic subsets; custom properties start once items finish. Only the root repositories, tags and
 * catalogued items loads record a LoadState, through AddState, which shares one list under a lock.
 * When all three have reported, it either shows an error dialog naming the failed loads or
 * publishes a fully-loaded event, and in both cases publishes a finished event carrying the
 * failure flag. The other loads only log their errors.
 */
namespace Connecter.Components.WorkspaceLoadStateManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using sybelio.Diagnostics;

    using Connecter.Extensibility;
    using Connecter.Model;
    using Connecter.Model.Items;
    using Connecter.Services;

    /// <summary>
    /// Exported through MEF as a startup action; NonShared gives each import its own instance, so
    /// each one has its own stopwatch and state list.
    /// </summary>
    [Export(typeof(IStartupAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WorkspaceLoadStateManager : IStartupAction
    {
        /// <summary>
        /// Number of loads that report through AddState: tags, catalogued items and root
        /// repositories. AddState acts once the list reaches this count, so it must match the
        /// number of loads that call AddState.
        /// </summary>
        private const int LoadStatesCount = 3;

        private readonly Stopwatch mStopwatch = new Stopwatch();

        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;

        private readonly IMessageDialog mMessageDialog;

        private readonly IWorkflowsManager mWorkflowsManager;
        private readonly IRepositoriesManager mRrepositoriesManager;
        private readonly IDynamicSubsetsManager mDynamicSubsetsManager;
        private readonly IItemCollectionsManager mItemCollectionsManager;
        private readonly IItemCustomPropertiesManager mItemCustomPropertiesManager;
        /// <summary>
        /// Results from loads that run concurrently; guarded by locking on the list itself in
        /// AddState.
        /// </summary>
        private readonly List<LoadState> mLoadStates;

        [ImportingConstructor]
        public WorkspaceLoadStateManager(
            ITagsManager tagsManager,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IWorkflowsManager workflowsManager,
            IRepositoriesManager repositoriesManager,
            IDynamicSubsetsManager dynamicSubsetsManager,
            IItemCollectionsManager itemCollectionsManager,
            IItemCustomPropertiesManager itemCustomPropertiesManager)
        {
            this.mTagsManager = tagsManager;
            this.mItemsManager = itemsManager;
            this.mMessageDialog = messageDialog;
            this.mWorkflowsManager = workflowsManager;
            this.mRrepositoriesManager = repositoriesManager;
            this.mDynamicSubsetsManager = dynamicSubsetsManager;
            this.mItemCollectionsManager = itemCollectionsManager;
            this.mItemCustomPropertiesManager = itemCustomPropertiesManager;
            this.mLoadStates = new List<LoadState>();
        }

        public double OrderingPriority => double.MinValue;

        /// <summary>
        /// LoadData is async void, so it runs until its first await and then this returns an
        /// already completed task; the caller gets no signal of when loading ends or whether it
        /// failed.
        /// </summary>
        public Task ExecuteAsync()
        {
            this.LoadData();

            return Task.FromResult(true);
        }

        private async void LoadData()
        {
            this.mStopwatch.Start();
            var tasks = new List<Task>();

            // Only these two tasks are awaited below; they are the ones whose results feed
            // AddState.
            tasks.Add(this.LoadRepositoriesAsync());
            tasks.Add(this.LoadTagsAndItemsAsync());

            // Started without awaiting; each of these catches and logs its own errors, and the
            // stopwatch does not wait for them.
            this.LoadWorkflowsAsync();
            this.LoadCollectionsAsync();
            this.LoadDynamicSubsetsAsync();

            await Task.WhenAll(tasks).ConfigureAwait(false);
            this.mStopwatch.Stop();

            // Elapsed covers only the repositories task and the tags-and-items task.
            Log.Info("[Workspace load] Total load time: {0}", this.mStopwatch.Elapsed);
        }

        /// <summary>
        /// Items load only after tags finish, whether tags succeeded or failed, because
        /// LoadTagsAsync catches its own exception.
        /// </summary>
        private async Task LoadTagsAndItemsAsync()
        {
            await this.LoadTagsAsync().ConfigureAwait(false);
            await this.LoadItemsAsync().ConfigureAwait(false);

            // Custom properties start after items but are not awaited, so this task can complete
            // before they finish.
            this.LoadCustomPropertiesAsync();
        }

        private async Task LoadWorkflowsAsync()
        {
            try
            {
                await this.mWorkflowsManager.LoadWorkflowsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading workflows");
            }
        }

        private async Task LoadCollectionsAsync()
        {
            try
            {
                await this.mItemCollectionsManager.LoadCollectionsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading collections");
            }
        }

        private async Task LoadDynamicSubsetsAsync()
        {
            try
            {
                await this.mDynamicSubsetsManager.LoadDynamicSubsetsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading dynamic subsets");
            }
        }

        /// <summary>
        /// Records a Tags state on both success and failure, so AddState still reaches its count
        /// when this load fails.
        /// </summary>
        private async Task LoadTagsAsync()
        {
            try
            {
                await this.mTagsManager.LoadRootTagsAsync().ConfigureAwait(false);
                this.AddState(LoadState.Successful(StateType.Tags));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading root tags");
                this.AddState(LoadState.Failed(StateType.Tags, ex));
            }
        }

        private async Task LoadItemsAsync()
        {
            try
            {
                await this.mItemsManager.LoadCataloguedItemsAsync().ConfigureAwait(false);
                this.AddState(LoadState.Successful(StateType.CataloguedItems));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading catalogued items");
                this.AddState(LoadState.Failed(StateType.CataloguedItems, ex));
            }
        }

        private async Task LoadRepositoriesAsync()
        {
            try
            {
                await this.mRrepositoriesManager.LoadRootRepositoriesAsync().ConfigureAwait(false);
                this.AddState(LoadState.Successful(StateType.RootRepositories));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading root repositories");
                this.AddState(LoadState.Failed(StateType.RootRepositories, ex));
            }
        }

        private async Task LoadCustomPropertiesAsync()
        {
            try
            {
                await this.mItemCustomPropertiesManager.LoadCustomPropertiesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading custom properties");
            }
        }

        private void AddState(LoadState state)
        {
            // The repositories task and the tags-and-items task run independently and resume with
            // ConfigureAwait(false), so calls can arrive on different threads at the same time.
            lock (this.mLoadStates)
            {
                this.mLoadStates.Add(state);

                // Acts only on the third result. For example, if Folders succeeds, Tags fails and
                // Files succeeds, failedLoadStates holds just the Tags state.
                if (this.mLoadStates.Count == LoadStatesCount)
                {
                    LoadState[] failedLoadStates = this.mLoadStates.Where(s => s.HasFailed).ToArray();
                    bool hasFailed = failedLoadStates.Any();

                    try
                    {
                        if (hasFailed)
                        {
                            string errorMessage = BuildEerrorMessages(failedLoadStates);

                            // The dialog task is not awaited.
                            this.mMessageDialog.ShowErrorAsync(errorMessage);
                        }
                        else
                        {
                            MessageBus.PublishEventAsync(new CataloguedDataFullyLoadedDomainEvent());
                        }

                        // Clearing lets a later round of three results be evaluated again; it runs
                        // only if the branch above did not throw.
                        this.mLoadStates.Clear();
                    }
                    finally
                    {
                        // Published in finally so listeners learn that loading ended even if
                        // building the message or showing the dialog throws; the exception still
                        // propagates afterwards.
                        MessageBus.PublishEventAsync(new LoadWorkspaceDataFinished(hasFailed));
                    }
                }
            }
        }

        /// <summary>
        /// Joins the failed names with commas and a final "and". Three failures give "Loading Tags,
        /// Files and Folders from the Workspace failed", two give "Loading Tags and Files ...", and
        /// one gives "Loading Folders ...". It is called only with a non-empty array.
        /// </summary>
        private static string BuildEerrorMessages(LoadState[] failedLoadStates)
        {
            var errorMessages = new StringBuilder();

            errorMessages.Append("Loading ");
            for (int i = 0; i < failedLoadStates.Length; i++)
            {
                LoadState failedLoad = failedLoadStates[i];

                if (i == failedLoadStates.Length - 1)
                {
                    errorMessages.Append(failedLoad.StateType);
                }
                else if (i == failedLoadStates.Length - 2)
                {
                    errorMessages.AppendFormat("{0} and ", failedLoad.StateType);
                }
                else
                {
                    errorMessages.AppendFormat("{0}, ", failedLoad.StateType);
                }
            }

            errorMessages.AppendLine(" from the Workspace failed");

            errorMessages.AppendLine();
            errorMessages.AppendLine("Restart Connecter to check if the problem still persists");

            errorMessages.AppendLine();
            // The embedded \n splits this advice across two lines in the dialog text.
            errorMessages.AppendLine("If the problem persists, check if the Workspace is available,\nyou have access to it and is not corrupted");

            errorMessages.AppendLine();
            errorMessages.AppendLine("If the Workspace is fine, go to About -> Acount Connecter\nand click 'send feedback' button to report the problem");
            return errorMessages.ToString();
        }

        /// <summary>
        /// Outcome of one tracked load; a null Exception means success, and only Successful passes
        /// null.
        /// </summary>
        private class LoadState
        {
            private LoadState(string type, Exception ex)
            {
                this.StateType = type;
                Exception = ex;
            }

            public string StateType { get; private set; }
            public Exception Exception { get; private set; }

            public bool HasFailed => this.Exception != null;

            public static LoadState Successful(string type)
            {
                return new LoadState(type, null);
            }

            public static LoadState Failed(string type, Exception ex)
            {
                return new LoadState(type, ex);
            }
        }

        /// <summary>
        /// User-facing names that BuildEerrorMessages prints; catalogued items show as "Files" and
        /// root repositories as "Folders".
        /// </summary>
        private static class StateType
        {
            public static string Tags = "Tags";
            public static string CataloguedItems = "Files";
            public static string RootRepositories = "Folders";
        }
    }
}
