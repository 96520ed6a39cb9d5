/*
 * Runs a background process that matches files in the workspace's root repository folders against
 * the logged-in user's web products, and reports its progress through IBackgroundProcess. The
 * outer class listens to login, logout, new-product and repository events and decides from the
 * startup type and current status whether each event should start a new scan. The nested helper
 * keeps the sets of products and folders and cancels any scan in progress before it starts one on
 * snapshots of both. It turns the scan's per-file callbacks into counters, a message and an error
 * list. Changes to the helper's Status and Message raise PropertyChanged, and changes to its
 * Errors raise ErrorsOccurred; the outer class forwards both as ProgressChanged. Initialize must
 * run first: it sets the startup type and, only for Personal workspaces, starts matching at once.
 */
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.WebProducts.DC
{
    class AutomaticProductFilesMatcher : IBackgroundProcess
    {
        #region Private Fields

        /// <summary>
        /// Guards StartCore only, so two callers cannot both pass the Running check and start at
        /// the same time; the helper's own sets are locked separately.
        /// </summary>
        readonly object mLock = new object();

        private readonly IWorkspace mWorkspace;
        private readonly IDCWebAccountManager mDcWebAccountManager;
        private readonly IRootRepositoriesContainer mRepositoriesContainer;
        private readonly IDCWebProductsUpdatesManager mDCWebProductsUpdatesManager;
        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;
        private readonly AutomaticProductFilesMatchHelper mAutomaticMatchHelper;

        /// <summary>
        /// Set once by HookToEvents, so repeated starts do not subscribe the handlers twice and
        /// then run each event twice.
        /// </summary>
        private bool mIsHookedToEvents;
        private BackgroundProcessStartupType mStartupType;

        #endregion Private Fields

        #region Private Properties

        /// <summary>
        /// True when an event should trigger a restart. NotRunning, which is set by StopAsync,
        /// always blocks events. Otherwise Automatic allows any status, while Manual needs Running.
        /// Examples: Manual and Stopped gives false, Manual and Running gives true, Automatic and
        /// Finished gives true.
        /// </summary>
        private bool ShouldStartOnEvent => (Status != BackgroundProcessStatus.NotRunning) && (mStartupType == BackgroundProcessStartupType.Automatic || Status == BackgroundProcessStatus.Running);

        private BackgroundProcessStatus Status => mAutomaticMatchHelper.Status;

        #endregion Private Properties

        #region Constructor

        public AutomaticProductFilesMatcher(
            object syncLock,
            IWorkspace workspace,
            IFileSystem fileSystem,
            IDCWebAccountManager dcWebAccountManager,
            IRootRepositoriesContainer repositoriesContainer,
            IDCWebProductsUpdatesManager updatesManager,
            IWebProductsWorkspaceServiceProvider webProductsServiceProvider,
            IDCWebProductsServiceProvider dCWebProductsServiceProvider)
        {
            mWorkspace = workspace;
            mDcWebAccountManager = dcWebAccountManager;
            mRepositoriesContainer = repositoriesContainer;
            mDCWebProductsUpdatesManager = updatesManager;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;

            // The file system and web products provider go only to the helper, which does the
            // scanning; the shared syncLock goes to its base.
            mAutomaticMatchHelper = new AutomaticProductFilesMatchHelper(syncLock, fileSystem, webProductsServiceProvider);
            // Any Status or Message change in the helper, and every Errors assignment, becomes a
            // ProgressChanged event for the host.
            mAutomaticMatchHelper.PropertyChanged += (o, e) => RaiseProgressChangedEvent();
            mAutomaticMatchHelper.ErrorsOccurred += (o, e) => RaiseProgressChangedEvent();
        }

        #endregion Constructor

        #region Interface Implementation

        #region IBackgroundProcess

        public event EventHandler ProgressChanged;

        public event EventHandler CanStartStopChanged;

        public string Name => mAutomaticMatchHelper.Name;

        public string Description => @"Matches product files";

        public BackgroundProcessStartupType StartupType
        {
            get => mStartupType;
            private set
            {
                mStartupType = value;
                RaiseProgressChangedEvent();
            }
        }

        public bool CanChangeStartupType => false;

        public bool CanStart
        {
            get
            {
                // The "as" cast returns null for an account object that is not a User, and that
                // blocks start just like having no logged-in user.
                var loggedInUser = mDcWebAccountManager.LoggedInUser as User;
                if (loggedInUser == null)
                    return false;

                return mRepositoriesContainer.Any() && loggedInUser.Products.Any();
            }
        }

        /// <summary>
        /// Only a scan in progress can be stopped; Stopped, Finished, Errored and NotRunning all
        /// report false.
        /// </summary>
        public bool CanStop => Status == BackgroundProcessStatus.Running;

        #endregion IBackgroundProcess

        #region IBackgroundProcess Methods

        async Task<BackgroundProcessProgress> IBackgroundProcess.GetProgressAsync()
        {
            var message = mAutomaticMatchHelper.Message;
            var status = Status;
            var errors = mAutomaticMatchHelper.Errors;
            // No activity log is kept, so progress always carries an empty log list with the
            // current message, status and errors.
            var logs = ImmutableList<ProcessActivity>.Empty;

            var progress = new BackgroundProcessProgress(Name, message, status, errors, logs);
            return await Task.FromResult(progress);
        }

        Task<IEnumerable<IBackgroundProcessCommand>> IBackgroundProcess.GetCommandsAsync()
        {
            // No commands
            return Task.FromResult(Enumerable.Empty<IBackgroundProcessCommand>());
        }

        /// <summary>
        /// Matches CanChangeStartupType being false: the startup type is fixed by Initialize from
        /// the workspace type.
        /// </summary>
        async Task IBackgroundProcess.ChangeStartupTypeAsync(BackgroundProcessStartupType startupType)
        {
            _ = startupType;
            await Task.FromResult(true);
            throw new InvalidOperationException("Changing startup type is not supported");
        }

        async Task IBackgroundProcess.StartAsync()
        {
            StartCore();
            await Task.FromResult(true);
        }

        async Task IBackgroundProcess.StopAsync()
        {
            // Marks the process NotRunning without clearing products. That status makes every
            // event handler return early until StartAsync runs StartCore again.
            mAutomaticMatchHelper.Stop(clearProducts: false, setStatupToStopped: true);
            await Task.FromResult(true);
        }

        #endregion IBackgroundProcess Methods

        #endregion Interface Implementation

        #region Favorite

        internal void Initialize()
        {
            // Personal workspaces start automatically; all others wait for an explicit StartAsync,
            // and until then no event handlers are hooked.
            mStartupType = mWorkspace.WorkspaceType == WorkspaceType.Personal
                ? BackgroundProcessStartupType.Automatic
                : BackgroundProcessStartupType.Manual;

            // Stopped, unlike NotRunning, lets ShouldStartOnEvent pass, so with Automatic startup
            // later login and repository events can start a scan.
            mAutomaticMatchHelper.Status = BackgroundProcessStatus.Stopped;

            if (mStartupType == BackgroundProcessStartupType.Automatic)
            {
                // Set first so the message is correct if no user is logged in.
                // StartIfUserIsLoggedIn clears it when a user is found.
                mAutomaticMatchHelper.Message = "User is not logged in";
                StartCore();
            }
            else
            {
                mAutomaticMatchHelper.Message = @"Automatic matching starts automatically for Personal workspace only";
            }
        }

        #endregion Favorite

        #region Private Implementation

        private void StartCore()
        {
            lock (mLock)
            {
                // A scan already in progress is left alone; restarts while running come only from
                // the event handlers.
                if (Status == BackgroundProcessStatus.Running)
                    return;

                // Hooking happens before the login check, so a later login or new repository still
                // reaches the handlers even if this start finds nothing to do.
                HookToEvents();

                // The helper's flag is set only after a successful login path ran, so when it is
                // set the products are already loaded and a restart is enough. Otherwise they are
                // downloaded first.
                if (mAutomaticMatchHelper.IsUserLoggedIn)
                {
                    mAutomaticMatchHelper.Restart();
                }
                else
                {
                    StartIfUserIsLoggedIn();
                }
            }
        }

        private void HookToEvents()
        {
            if (mIsHookedToEvents)
                return;

            mDCWebProductsUpdatesManager.NewProductsAvailable += OnNewProductsAvailableEventHandler;

            mDcWebAccountManager.UserLoggedIn += OnUserLoggedInEventHandler;
            mDcWebAccountManager.UserLoggedOut += OnUserLoggedOutEventHandler;

            // If repositories are already loaded their folders are added now, and the Loaded event
            // would not arrive again; otherwise the folders come through
            // OnRootRepositoriesLoadedEventHandler.
            if (mRepositoriesContainer.AreRootRepositoriesLoaded)
                mAutomaticMatchHelper.AddDirectoriesAndRestart(mRepositoriesContainer.Select(r => r.DirectoryPath));
            else
                mRepositoriesContainer.RootRepositoriesLoaded += OnRootRepositoriesLoadedEventHandler;
            mRepositoriesContainer.RootRepositoriesAdded += OnRootRepositoriesAddedEventHandler;
            mRepositoriesContainer.RootRepositoriesRemoved += OnRootRepositoriesRemovedEventHandler;

            mIsHookedToEvents = true;
        }

        private void StartIfUserIsLoggedIn()
        {
            if (!mDcWebAccountManager.IsUserLoggedIn)
                return;

            // Marks the helper logged in before the download finishes, so StartCore on a later
            // call restarts instead of downloading again.
            mAutomaticMatchHelper.Message = string.Empty;
            mAutomaticMatchHelper.IsUserLoggedIn = true;

            var user = mDcWebAccountManager.LoggedInUser as User;
            // Products arrive asynchronously. On failure the error is only logged and no restart
            // happens, so the helper stays without products until a NewProductsAvailable event or
            // a logout and login.
            mDCWebProductsServiceProvider.GetOrDownloadUserProductsAsync(user)
                .ContinueOnDefaultContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while getting user products");
                }).WhenDone(products =>
                {
                    mAutomaticMatchHelper.AddWebProductsAndRestart(products);
                });
        }

        private void RaiseProgressChangedEvent() => ProgressChanged?.Invoke(this, EventArgs.Empty);

        private void OnUserLoggedInEventHandler(object sender, EventArgs e)
        {
            // A user-stopped process ignores logins until StartAsync.
            if (Status == BackgroundProcessStatus.NotRunning)
                return;

            // In Manual mode a login only clears the message; scanning waits for an explicit
            // start.
            if (StartupType == BackgroundProcessStartupType.Manual)
            {
                mAutomaticMatchHelper.Message = string.Empty;
                return;
            }

            StartCore();
        }

        private void OnUserLoggedOutEventHandler(object sender, EventArgs e)
        {
            if (Status == BackgroundProcessStatus.NotRunning)
                return;

            // Logout clears the flag and drops all products, so the next login goes through
            // StartIfUserIsLoggedIn and downloads the new user's products. Status becomes Stopped,
            // not NotRunning, so events keep working.
            mAutomaticMatchHelper.IsUserLoggedIn = false;
            mAutomaticMatchHelper.Stop(clearProducts: true, setStatupToStopped: false);

            if (StartupType == BackgroundProcessStartupType.Manual)
            {
                mAutomaticMatchHelper.Message = string.Empty;
                return;
            }
        }

        private void OnNewProductsAvailableEventHandler(object sender, NewProductsAvailableEventArgs args)
        {
            // Unlike folders, products that arrive while no restart is due are not stored.
            if (!ShouldStartOnEvent)
                return;

            mAutomaticMatchHelper.AddWebProductsAndRestart(args.NewProducts);
        }

        private void OnRootRepositoriesLoadedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
        {
            // Loaded folders are kept even while no restart is due, so the next start scans them.
            if (!ShouldStartOnEvent)
            {
                mAutomaticMatchHelper.AddDirectories(e.Value.Select(r => r.DirectoryPath).ToArray());
                return;
            }

            // An empty load adds nothing and does not cancel a scan in progress.
            if (e.Value.Any())
                mAutomaticMatchHelper.AddDirectoriesAndRestart(e.Value.Select(r => r.DirectoryPath));
        }

        private void OnRootRepositoriesAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
        {
            // Adding folders while no restart is due starts no scan; the folders are only added to
            // the set, so the next start scans them.
            if (!ShouldStartOnEvent)
            {
                mAutomaticMatchHelper.AddDirectories(e.Value.Select(r => r.DirectoryPath).ToArray());
                return;
            }

            // Folders already in the set are ignored by the HashSet, but the scan still restarts.
            mAutomaticMatchHelper.AddDirectoriesAndRestart(e.Value.Select(r => r.DirectoryPath).ToArray());
        }

        private void OnRootRepositoriesRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
        {
            // Removing folders after a completed run, or while no restart is due, starts no new
            // scan; the folders are only taken out of the set, so later restarts skip them.
            if (Status == BackgroundProcessStatus.Finished || !ShouldStartOnEvent)
            {
                mAutomaticMatchHelper.RemoveDirectories(e.Value.Select(r => r.DirectoryPath).ToArray());
                return;
            }

            mAutomaticMatchHelper.RemoveDirectoriesAndRestart(e.Value.Select(r => r.DirectoryPath).ToArray());
        }

        #endregion Private Implementation

        /// <summary>
        /// Holds the product and folder sets and the run state, and turns the base matcher's
        /// per-directory, per-file and error callbacks into counters, a message and an error list.
        /// Every public mutator takes mLock, which the methods ending in NonLocking expect their
        /// caller to hold already.
        /// </summary>
        private sealed class AutomaticProductFilesMatchHelper : ProductFilesMatcherBase, INotifyPropertyChanged
        {
            #region Public Properties

            readonly HashSet<IWebProduct> mWebProducts = new HashSet<IWebProduct>();
            readonly HashSet<DirectoryPath> mDirectories = new HashSet<DirectoryPath>();
            /// <summary>
            /// Belongs to the scan in progress, or is null when none is running. The continuation
            /// compares against it to tell whether its own run was replaced.
            /// </summary>
            CancellationTokenSource mCancellationTokenSource;

            /// <summary>
            /// Counters for the current run; only a fresh start replaces it, not a restart during a
            /// run.
            /// </summary>
            Info mInfo;

            #region Runing State

            /// <summary>
            /// True from a fresh start until that run's continuation or Stop. Restarts during a run
            /// keep it set, so they neither reset Info nor clear Errors.
            /// </summary>
            bool mIsRunning;

            #endregion Runing State

            #region Progress Values

            BackgroundProcessStatus mStatus;

            public BackgroundProcessStatus Status
            {
                get => mStatus;
                set
                {
                    // Setting an equal value raises no event, so repeated writes of the same
                    // status do not flood ProgressChanged.
                    if (mStatus == value)
                        return;

                    mStatus = value;
                    RaisePropertyChangedEvent(nameof(Status));
                }
            }

            string mMessage;

            public string Message
            {
                get => mMessage;
                set
                {
                    if (string.Equals(mMessage, value))
                        return;

                    mMessage = value;
                    RaisePropertyChangedEvent(nameof(Message));
                }
            }

            ImmutableList<ProcessActivity> mErrors;

            public ImmutableList<ProcessActivity> Errors
            {
                get => mErrors;
                // Raises ErrorsOccurred on every assignment, even with the same list; each error
                // callback assigns a new list with one more entry.
                set
                {
                    mErrors = value;
                    RaiseErrorsOccurredEvent();
                }
            }

            #endregion Progress Values

            public bool IsUserLoggedIn { get; set; }

            public bool CanStart
            {
                get
                {
                    bool canStart;
                    lock (mLock)
                    {
                        // Read under the lock so the three checks see one consistent state of the
                        // sets.
                        canStart = IsUserLoggedIn
                            && mDirectories.Any()
                            && mWebProducts.Any();
                    }
                    return canStart;

                }
            }

            #endregion Public Properties

            #region Event Implementation

            public event EventHandler ErrorsOccurred;

            public event PropertyChangedEventHandler PropertyChanged;
            #endregion Event Implementation

            #region Constructor

            public AutomaticProductFilesMatchHelper(
               object syncLock,
               IFileSystem fileSystem,
               IWebProductsWorkspaceServiceProvider webProductsServiceProvider)
               : base("Automatic Matcher", syncLock, fileSystem, webProductsServiceProvider)
            {
                mInfo = new Info();
                mMessage = string.Empty;
                mErrors = ImmutableList<ProcessActivity>.Empty;
                // The outer class subscribes only after construction, so this initial Stopped
                // status reaches no listener.
                Status = BackgroundProcessStatus.Stopped;
            } 
            #endregion Constructor

            #region Public

            public void Restart()
            {
                lock (mLock)
                {
                    RestartNonLocking();
                }
            }

            public void AddWebProductsAndRestart(IEnumerable<IWebProduct> newProducts)
            {
                lock (mLock)
                {
                    mWebProducts.AddRange(newProducts);
                    RestartNonLocking();
                }
            }

            /// <summary>
            /// One folder is wrapped in an array so it goes through the same locked add and
            /// restart.
            /// </summary>
            public void AddDirectoryAndRestart(DirectoryPath directoryPath)
                => AddDirectoriesAndRestart(new[] { directoryPath });

            public void AddDirectoriesAndRestart(IEnumerable<DirectoryPath> directoryPaths)
            {
                lock (mLock)
                {
                    mDirectories.AddRange(directoryPaths);
                    RestartNonLocking();
                }
            }

            public void AddDirectories(IEnumerable<DirectoryPath> directoryPaths)
            {
                lock (mLock)
                {
                    mDirectories.AddRange(directoryPaths);
                }
            }

            public void RemoveDirectories(IEnumerable<DirectoryPath> directoryPaths)
            {
                lock (mLock)
                {
                    mDirectories.RemoveRange(directoryPaths);
                }
            }

            public void RemoveDirectoriesAndRestart(IEnumerable<DirectoryPath> directoryPaths)
            {
                lock (mLock)
                {
                    mDirectories.RemoveRange(directoryPaths);
                    RestartNonLocking();
                }
            }

            public void Stop(bool clearProducts, bool setStatupToStopped)
            {
                lock (mLock)
                {
                    // Cleared before cancelling, so the cancelled run's continuation sees it false
                    // and leaves the Status set below.
                    mIsRunning = false;
                    if (clearProducts)
                        mWebProducts.Clear();

                    CancelRunninMatchNonLocking();

                    // True for a user stop (NotRunning, which blocks events) and false for logout
                    // (Stopped, which lets Automatic mode restart on the next login).
                    if (setStatupToStopped)
                        Status = BackgroundProcessStatus.NotRunning;
                    else
                        Status = BackgroundProcessStatus.Stopped;
                }
            }

            #endregion Public

            #region Private Implementation

            private void CancelRunninMatchNonLocking()
            {
                if (mCancellationTokenSource != null)
                {
                    // Cancel comes before Dispose so the old scan observes cancellation through
                    // its token; nulling the field keeps later calls from cancelling a disposed
                    // source.
                    mCancellationTokenSource.Cancel();
                    mCancellationTokenSource.Dispose();
                    mCancellationTokenSource = null;
                }
            }

            private void RestartNonLocking()
            {
                // Any scan in progress is cancelled first, even when the checks below return
                // early, so removing the last folder stops scanning.
                CancelRunninMatchNonLocking();
                UpdateMessage();

                // With no products or no folders nothing starts and Status stays as it was;
                // UpdateMessage above has already said which one is missing.
                if (!mWebProducts.Any() || !mDirectories.Any())
                    return;

                if (!mIsRunning)
                {
                    // Only a fresh run resets counters and errors. Example: a run has processed 2
                    // directories when a folder is added; mIsRunning is still true, so the counts
                    // go on from 2 while the new scan is given every folder again.
                    mInfo = new Info();
                    Status = BackgroundProcessStatus.Running;
                    UpdateMessage();
                    Errors = ImmutableList<ProcessActivity>.Empty;
                    mIsRunning = true;
                }

                // Snapshots let the scan run outside the lock while handlers keep changing the
                // sets.
                var products = mWebProducts.ToArray();
                var directories = mDirectories.ToArray();

                // Kept in a local so the continuation can compare its own source with whatever the
                // field holds when it finishes.
                var cancellationTokenSource = mCancellationTokenSource = new CancellationTokenSource();
                this.StartMatchAsync(directories, products, cancellationTokenSource.Token)
                    .ContinueOnDefaultContext()
                    .WhenFinishes(t =>
                    {
                        lock (mLock)
                        {
                            // mIsRunning is cleared by Stop, so a continuation from a stopped run
                            // only refreshes the message and leaves Status as Stop set it. A run
                            // that a restart replaced with a new one does the same, and leaves
                            // mIsRunning and Status to the new run.
                            if (!mIsRunning || (mCancellationTokenSource != null && mCancellationTokenSource != cancellationTokenSource))
                            {
                                UpdateMessage();
                                return;
                            }

                            // Only the surviving run gets here and clears the flag, so the next
                            // restart counts as a fresh run.
                            mIsRunning = false;

                            if (t.IsFaulted)
                            {
                                Log.Error(t.Exception, "Error occured in automatic mathing of product files");
                                Status = BackgroundProcessStatus.Errored;
                            }
                            else if (t.Status == TaskStatus.RanToCompletion)
                            {
                                Status = BackgroundProcessStatus.Finished;
                            }

                            UpdateMessage();
                        }
                    });
            }

            /// <summary>
            /// Picks the first missing precondition in a fixed order: login, then products, then
            /// folders. Example: logged in, 3 products, no folders gives "No repositories are
            /// available". Only when all three are present does it show the counters.
            /// </summary>
            private void UpdateMessage()
            {
                if (!IsUserLoggedIn)
                {
                    Message = "User is not logged in";
                    return;
                }

                if (!mWebProducts.Any())
                {
                    Message = "No products are available";
                    return;
                }

                if (!mDirectories.Any())
                {
                    Message = "No repositories are available";
                    return;
                }

                Message = mInfo.ToString();
            }

            protected override void OnBeforeMatchFilesFromDirectory(DirectoryPath directory)
            {
                base.OnBeforeMatchFilesFromDirectory(directory);
                // Counts a directory before it is matched, so a directory whose match then fails
                // is still counted.
                mInfo.ProcessedDirectoriesCount++;
                Message = mInfo.ToString();
            }

            protected override void OnBeforeMatchFile(string fsFileFullPath)
            {
                base.OnBeforeMatchFile(fsFileFullPath);
                mInfo.ProcessedFilesCount++;
                Message = mInfo.ToString();
                // Entered at the first file, once, so that OnAfterMatchFile can call Monitor.Wait on
                // the same object for each file, and the base releases it after the match.
                if (!Monitor.IsEntered(mMatchSyncLock))
                    Monitor.Enter(mMatchSyncLock);
            }

            protected override void OnAfterMatchFile(string fsFileFullPath, int matchedProductFilesCount)
            {
                base.OnAfterMatchFile(fsFileFullPath, matchedProductFilesCount);
                // Counts accumulate over the whole run, across restarts, until a fresh start
                // replaces mInfo.
                mInfo.MatchedProductFilesCount += matchedProductFilesCount;
                Message = mInfo.ToString();
                // Releases the match lock for about 10 ms per file, or less if it is pulsed, which
                // throttles the scan; 1,000 files add roughly 10 seconds. Monitor.Wait throws
                // unless the lock is held, which is why OnBeforeMatchFile enters it.
                Monitor.Wait(mMatchSyncLock, 10);
            }

            protected override void OnErrorWhileMatching(Exception ex)
            {
                base.OnErrorWhileMatching(ex);
                // Errors only add entries to the list; they do not change Status, which becomes
                // Errored only when the whole scan task faults.
                Errors = Errors.Add(ProcessActivity.UtcNow("Unexpected error occured while matching"));
            }

            protected override void OnErrorWhileMatchingDirectory(DirectoryPath directoryPath, Exception ex)
            {
                base.OnErrorWhileMatchingDirectory(directoryPath, ex);
                Errors = Errors.Add(ProcessActivity.UtcNow($"Error while matching directory {directoryPath}"));
            }

            protected override void OnErrorWhileMatchingFile(string filePath, Exception ex)
            {
                base.OnErrorWhileMatchingFile(filePath, ex);
                Errors = Errors.Add(ProcessActivity.UtcNow($"Error while matching file {filePath}"));
            }

            private void RaiseErrorsOccurredEvent()
            {
                ErrorsOccurred?.Invoke(this, EventArgs.Empty);
            }

            private void RaisePropertyChangedEvent(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion Private Implementation
        }

        /// <summary>
        /// Plain counters that a single scan updates one callback at a time; ToString renders them
        /// for Message, for example "Processed directories: 2, Processed files: 40, Matched files:
        /// 5".
        /// </summary>
        private class Info
        {
            public int ProcessedDirectoriesCount;
            public int MatchedProductFilesCount;
            public int ProcessedFilesCount;

            public override string ToString()
            {
                return $"Processed directories: {ProcessedDirectoriesCount}, Processed files: {ProcessedFilesCount}, Matched files: {MatchedProductFilesCount}";
            }
        }
    }
}
