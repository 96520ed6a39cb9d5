/*
 * Watches the file system under each user root repository and republishes what the listeners
 * report as domain events on the message bus. Bus events about roots being loaded, added, removed
 * or moved drive StartRepositoriesEventListenersAsync and StopRepositoriesEventListenersAsync,
 * which create, start, stop and dispose listeners and keep them in mRepositoriesEventListeners.
 * Listener callbacks map the item type and change type to one specific InFS event and publish it.
 * All listener bookkeeping and all publishing are queued on one task factory instead of running on
 * the calling thread. Initialize loads the configuration before registering the bus handlers, so
 * the monitoring flags are set before any listener is created.
 */
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.FileSystemMonitor
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FileSystemMonitor : ApplicationComponentBase
    {
        private readonly IFileSystemEventListenerFactory mFileSystemEventListenerFactory;
        private readonly FileSystemMonitorConfiguration mConfiguration;
        /// <summary>
        /// Every task that touches mRepositoriesEventListeners or publishes an event is started on
        /// this factory. List&lt;T&gt; is not thread-safe, so the list depends on these tasks not
        /// running at the same time.
        /// </summary>
        private readonly TaskFactory mTaskFactory;

        /// <summary>
        /// Holds only listeners whose Start succeeded. Stopping finds a listener by comparing a
        /// root's DirectoryPath with each listener's Folder.
        /// </summary>
        private readonly List<IFileSystemEventListener> mRepositoriesEventListeners;

        [ImportingConstructor]
        public FileSystemMonitor(IComponentSettingsProvider settingsProvider,
                                    IFileSystemEventListenerFactory fileSystemEventListenerFactory)
        {
            mFileSystemEventListenerFactory = fileSystemEventListenerFactory;
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);

            mRepositoriesEventListeners = new List<IFileSystemEventListener>();

            mConfiguration = new FileSystemMonitorConfiguration(settingsProvider);
        }

        public override AppComponentInitResult Initialize()
        {
            // Loaded before the handlers below are registered, so listener creation uses the
            // stored flags rather than the constructor defaults.
            mConfiguration.Initialize();

            // RootRepositoriesLoaded supplies the initial set of roots. The other three events
            // add, remove or move single roots relative to that set.
            this.MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            this.MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
            this.MessageBus.RegisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
            this.MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);

            return AppComponentInitResult.SUCCESS;
        }

        public override void ShutDown()
        {
            // Handlers are removed before cleanup is queued, so bus events that arrive during
            // shutdown no longer queue new start or stop work.
            this.MessageBus.UnregisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler);
            this.MessageBus.UnregisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
            this.MessageBus.UnregisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
            this.MessageBus.UnregisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);

            // Each listener is stopped before it is disposed. The list is cleared inside a task on
            // the same factory that every other access to the list uses.
            this.mTaskFactory.StartNewWithErrorLogging(() =>
            {
                foreach (var repoEventLister in this.mRepositoriesEventListeners)
                {
                    repoEventLister.Stop();
                    repoEventLister.Dispose();
                }
                this.mRepositoriesEventListeners.Clear();
            }, "Error while disposing listeners");
        }
         
        private void PublishEvent(IDomainEvent evnt)
        {
            this.MessageBus.PublishEvent(evnt);
        }

        private Task StartRepositoriesEventListenersAsync(IEnumerable<Model.BusinessObjects.IRepository> repositories)
        { 

            return this.mTaskFactory.StartNewWithErrorLogging(() =>
            {
                var startErrors = new List<Exception>();
                // The sequence is enumerated when the queued task runs, not when this method is
                // called.
                foreach (var repository in repositories)
                {
                    //check if we want to monitor changes for this folder
                    if ((!repository.IsNetworkPath && this.mConfiguration.EnableLocalFoldersMonitoring)
                        || (repository.IsNetworkPath && this.mConfiguration.EnableNetworkFoldersMonitoring))
                    {
                        // Reached only when the flag for the root's kind is set. For example, a
                        // network root with EnableNetworkFoldersMonitoring false gets no listener,
                        // and a later stop for its path finds no match and does nothing.
                        var fsListener = this.mFileSystemEventListenerFactory.CreateListener(repository.DirectoryPath.FullPath, true);
                        fsListener.Events = FileSystemEvents.Deleted | FileSystemEvents.Created | FileSystemEvents.Changed | FileSystemEvents.Renamed;
                        fsListener.Changes = FileSystemItemChangeType.LastContentWrite | FileSystemItemChangeType.Name;
                        // Handlers are attached before Start so notifications raised as soon as
                        // the listener starts already have a subscriber.
                        fsListener.ItemCreated += this.OnFileSystemItemCreatedEventHandler;
                        fsListener.ItemDeleted += this.OnFileSystemItemDeletedEventHandler;
                        fsListener.ItemChanged += this.OnFileSystemItemChangedEventHandler;

                        // Started before being added to the list; if Start throws the listener is
                        // detached and disposed, and the remaining roots still get listeners.
                        try
                        {
                            fsListener.Start();
                            this.mRepositoriesEventListeners.Add(fsListener);
                        }
                        catch (Exception ex)
                        {
                            fsListener.ItemCreated -= this.OnFileSystemItemCreatedEventHandler;
                            fsListener.ItemDeleted -= this.OnFileSystemItemDeletedEventHandler;
                            fsListener.ItemChanged -= this.OnFileSystemItemChangedEventHandler;
                            fsListener.Dispose();
                            startErrors.Add(ex);
                        }
                    }
                }
                // Thrown only after every root has been tried, so one failing root does not
                // prevent the rest from starting, and all start failures come out together through
                // StartNewWithErrorLogging.
                if (startErrors.Count > 0)
                    throw new AggregateException(startErrors);
            }, "Error while restarting repositories watchers!");
        }

        private Task StopRepositoriesEventListenersAsync(IEnumerable<DirectoryPath> repositoryPaths)
        {
            return this.mTaskFactory.StartNewWithErrorLogging(() =>
            {
                foreach (var repoPath in repositoryPaths)
                {
                    // FirstOrDefault stops at most one listener per path on each call. A path with
                    // no listener, such as one skipped by the monitoring flags, is ignored.
                    var repoEventListener = this.mRepositoriesEventListeners.FirstOrDefault(w => repoPath.Equals(w.Folder));
                    if (repoEventListener != null)
                    {
                        repoEventListener.Stop();
                        repoEventListener.Dispose();
                        this.mRepositoriesEventListeners.Remove(repoEventListener);
                    }
                }
            }, "Error while stopping repositories watchers!");
        }

        private void OnFileSystemItemCreatedEventHandler(object sender, FileSystemChangedEventArgs e)
        { 
            var itemType = e.ItemType;

            this.mTaskFactory.StartNewWithErrorLogging(() =>
            {
                // Folders become repository events and files become item events. Any other item
                // type publishes nothing.
                if (itemType == FileSystemItemType.Folder)
                    this.PublishEvent(new Model.Repositories.RepositoryCreatedInFS(e.ItemFullPath));
                else if (itemType == FileSystemItemType.File)
                    this.PublishEvent(new Model.Items.ItemCreatedInFS(e.ItemFullPath));
            }, $"Error while handling item created for {e.ItemFullPath}");
        }

        private void OnFileSystemItemDeletedEventHandler(object sender, FileSystemChangedEventArgs e)
        {
            this.mTaskFactory.StartNewWithErrorLogging(() =>
            {
                // Both events are published for every deletion, item first and then repository,
                // with no check on the item type.
                this.PublishEvent(new Model.Items.ItemDeletedInFS(e.ItemFullPath));
                this.PublishEvent(new Model.Repositories.RepositoryDeletedInFS(e.ItemFullPath));
            }, $"Error while handling item deleted for {e.ItemFullPath}");
        }

        private void OnFileSystemItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs e)
        { 
            // Each supported pair of item type and change type maps to one event: for folders
            // LastContentWrite, Name and Path, and for files Name and LastContentWrite. Any other
            // pair is dropped without queuing a task.
            if (e.ItemType == FileSystemItemType.Folder)
            {
                if (e.ItemChangeType == FileSystemItemChangeType.LastContentWrite)
                {
                    this.mTaskFactory.StartNewWithErrorLogging(() =>
                    {
                        this.PublishEvent(new Model.Repositories.RepositoryLastWriteTimeChangedInFS(e.ItemFullPath));
                    }, "error while handling folder name changed");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.Name)
                {
                    this.mTaskFactory.StartNewWithErrorLogging(() =>
                    {
                        this.PublishEvent(new Model.Repositories.RepositoryRenamedInFS(e.ItemFullPath, e.NewName));
                    }, "error while handling folder name changed");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.Path)
                {
                    this.mTaskFactory.StartNewWithErrorLogging(() =>
                    {
                        // Carries both the old and the new full path, while the rename events
                        // carry only the new name.
                        this.PublishEvent(new Model.Repositories.RepositoryFullPathChangedInFS(e.ItemFullPath, e.NewFullPath));
                    }, "error while handling folder parent name changed");
                }
            }
            else if (e.ItemType == FileSystemItemType.File)
            {
                if (e.ItemChangeType == FileSystemItemChangeType.Name)
                {
                    this.mTaskFactory.StartNewWithErrorLogging(() =>
                    {
                        this.PublishEvent(new Model.Items.ItemRenamedInFS(e.ItemFullPath, e.NewName));
                    }, "Error while handling LastWriteTimeChanged");
                }
                else if (e.ItemChangeType == FileSystemItemChangeType.LastContentWrite)
                {
                    this.mTaskFactory.StartNewWithErrorLogging(() =>
                    {
                        this.PublishEvent(new Model.Items.ItemLastWriteTimeChangedInFS(e.ItemFullPath));
                    }, "Error while handling LastWriteTimeChanged");
                }
            }
        }

        private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt)
        { 
            // The returned task is not awaited. The handler returns as soon as the work is queued.
            this.StartRepositoriesEventListenersAsync(evnt.RootRepositories); 
        }
         
        private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt)
        {
            this.StartRepositoriesEventListenersAsync(new[] { evnt.Repository });
        }

        private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt)
        {
            // Only removals flagged as user roots reach the listeners, because listeners are
            // created only from root events.
            if (evnt.WereUserRoots)
            {
                // Paths are copied into an array before queuing, so the queued stop does not
                // enumerate evnt.Repositories later.
                var repoPaths = evnt.Repositories.Select(r => r.DirectoryPath).ToArray();
                this.StopRepositoriesEventListenersAsync(repoPaths);
            }
        }

        private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            // Non-root repositories never own a listener, so only the move of a root needs a
            // restart.
            if (!evnt.Repository.IsUserRoot)
                return;

            //stop and restart 
            this.StopRepositoriesEventListenersAsync(new[] { evnt.OldRepositoryPath });
            // The stop is queued first and finds the listener by the old path. The new listener is
            // then created from evnt.Repository's current DirectoryPath.
            this.StartRepositoriesEventListenersAsync(new[] { evnt.Repository });
        }
    }
}
