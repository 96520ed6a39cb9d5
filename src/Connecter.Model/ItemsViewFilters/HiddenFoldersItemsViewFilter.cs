/*
 * Hides items that lie in hidden repository folders when items are shown in repository mode. It
 * keeps a set of hidden repository paths, filled from the repositories manager on Start and
 * updated from repository-hidden events. Each change, and the one watched setting, raises
 * ItemsAvailableForFiltering so listeners can request a fresh filter. Initialize subscribes, and
 * ShutDown unsubscribes and empties the set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsFilters;
using Connecter.Model.Repositories;
using Connecter.Services;

namespace Connecter.Model.ItemsViewFilters
{
    [Export(typeof(IItemsViewFilterPlugin))]
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class HiddenFoldersItemsViewFilter : ApplicationComponentBase, IItemsViewFilterPlugin
    {
        private readonly IDispatcherService mDispatcher;
        private readonly ISettingsManager mSettingsManager;
        private readonly IRepositoriesManager mRepositoriesManager;
        /// <summary>
        /// Shared by reference with every Filter created, so filters already handed out see later
        /// additions and removals.
        /// </summary>
        private readonly HashSet<DirectoryPath> mHiddenRepositoryPaths;

        public event EventHandler ItemsAvailableForFiltering;

        [ImportingConstructor]
        public HiddenFoldersItemsViewFilter(IDispatcherService dispatcher, ISettingsManager settingsManager, IRepositoriesManager repositoriesManager)
        {
            mDispatcher = dispatcher;
            mSettingsManager = settingsManager;
            mRepositoriesManager = repositoriesManager;
            mHiddenRepositoryPaths = new HashSet<DirectoryPath>();
        }

        public override AppComponentInitResult Initialize()
        {
            mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
            MessageBus.RegisterEventHandler<RepositoryIsHiddenChanged>(OnRepositoryIsHiddenChangedDomainEventHandler);
            return AppComponentInitResult.Keep;
        }

        public override void Start()
        {
            // The continuation is scheduled on the dispatcher's task scheduler, so the initial
            // fill goes through the dispatcher like the event-driven updates below.
            mRepositoriesManager.GetHiddenRepositoryPathsAsync().WhenDone(paths =>
            {
                mHiddenRepositoryPaths.AddRange(paths);
                OnItemsAvailableForFiltering();
                
            }, mDispatcher.DispatcherTaskScheduler);
        }

        public override void ShutDown()
        {
            mSettingsManager.SettingChanged -= OnSettingsManagerSettingChangedEventHandler;
            MessageBus.UnregisterEventHandler<RepositoryIsHiddenChanged>(OnRepositoryIsHiddenChangedDomainEventHandler);
            mHiddenRepositoryPaths.Clear();
        }

        public void AttachToContainer(IItemsContainer container) { }
        public void DetachFromContainer() { }

        public IItemsFilter CreateFilter(ItemsSupplyType supplyType)
        {
            // Outside repository mode, or when hidden folders are set to be shown, every item
            // passes; otherwise the live hidden-path set decides.
            if (!supplyType.IsRepositoryMode() || mSettingsManager.ShowHiddenFolders)
            {
                return new AlwaysPassesFilter();
            }
            return new Filter(mHiddenRepositoryPaths);
        }

        private void OnItemsAvailableForFiltering()
        {
            ItemsAvailableForFiltering?.Invoke(this, EventArgs.Empty);
        }

        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            // Only this one setting raises the event; all other setting changes are ignored.
            if (e.Value == 18)
            {
                OnItemsAvailableForFiltering();
            }
        }

        private void OnRepositoryIsHiddenChangedDomainEventHandler(RepositoryIsHiddenChanged evnt)
        {
            // The change is sent to the dispatcher, so the set is changed there in the same way as
            // the initial fill in Start.
            mDispatcher.BeginInvoke(() =>
            {
                if (evnt.Repository.IsHidden)
                {
                    mHiddenRepositoryPaths.Add(evnt.Repository.DirectoryPath);
                }
                else
                {
                    mHiddenRepositoryPaths.Remove(evnt.Repository.DirectoryPath);
                }
                OnItemsAvailableForFiltering();
            });
        }

        private class Filter : IItemsFilter
        {
            private readonly HashSet<DirectoryPath> mHiddenRepositories;

            public Filter(HashSet<DirectoryPath> hiddenRepositories)
            {
                mHiddenRepositories = hiddenRepositories;
            }

            public bool PassesFilter(IBaseItem item)
            {
                return !IsInHIddenRepository(item);
            }

            private bool IsInHIddenRepository(IBaseItem item)
            {
                // An item is hidden if its folder is a hidden path or lies below one, so items in
                // any subfolder of a hidden repository are excluded. When there is no exact match,
                // the Any check scans the whole set for each item.
                return mHiddenRepositories.Contains(item.DirectoryPath) || mHiddenRepositories.Any(hiddenPath => item.DirectoryPath.IsSubdirectoryOf(hiddenPath));
            }
        }
    }
}
