/*
 * Opens a modal version history window for each item and tracks in a set which items have one
 * open, so an item never gets a second window. Show checks CanShowFor, adds the item to the set,
 * raises the opened event, then blocks in ShowDialog. Closing the window removes the item and
 * raises the closed event before ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using sybelio;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.Views
{
    /// <summary>
    ///     A service to present the version history window for a <see cref="IBaseItem" />.
    /// </summary>
    [Export(typeof(IVersionHistoryPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VersionControlVersionHistoryPresenter : DispatcherObjectBase<IVersionHistoryPresenterService>, IVersionHistoryPresenterService
    {
        public event SingleValueArgsEventHandler<IBaseItem> VersionHistoryOpened;
        public event SingleValueArgsEventHandler<IBaseItem> VersionHistoryClosed;

        /// <summary>
        /// Membership uses the items' own equality. An item stays in the set from just before its
        /// opened event until its window closes.
        /// </summary>
        private readonly HashSet<IBaseItem> mShownItems = new HashSet<IBaseItem>();

        [ImportingConstructor]
        public VersionControlVersionHistoryPresenter(IDispatcherService dispatcherService) : base(dispatcherService)
        {
        }

        public bool IsShowing(IBaseItem item)
        {
            return mShownItems.Contains(item);
        }

        public bool CanShowFor(IBaseItem item)
        {
            // An item qualifies only when no window is open for it and it has versions.
            return !IsShowing(item) && item.HasVersions();
        }

        public void Show(IBaseItem item)
        {
            if (!CanShowFor(item))
                return;

            VersionControlVersionHistoryWindow window = new VersionControlVersionHistoryWindow(item)
            {
                Owner = Application.Current.MainWindow
            };
            window.Closed += OnWindowClosedEventHandler;
            mShownItems.Add(item);
            RaiseOpenedEvent(item);

            window.ShowDialog();
        }

        private void RaiseOpenedEvent(IBaseItem item)
        {
            VersionHistoryOpened?.Invoke(this, new SingleValueEventArgs<IBaseItem>(item));
        }

        private void RaiseClosedEvent(IBaseItem item)
        {
            VersionHistoryClosed?.Invoke(this, new SingleValueEventArgs<IBaseItem>(item));
        }

        private void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            VersionControlVersionHistoryWindow window = (VersionControlVersionHistoryWindow)sender;
            window.Closed -= OnWindowClosedEventHandler;
            // The window's Item is the item its constructor received, so this removes the same
            // entry that Show added.
            mShownItems.Remove(window.Item);
            RaiseClosedEvent(window.Item);
        }
    }
}
