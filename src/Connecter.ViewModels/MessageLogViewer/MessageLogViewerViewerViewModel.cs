/*
 * Shows the entries of a message log as a sorted list of row view models. Initialize stores the
 * log, builds the rows once and then subscribes to the log's new messages event. Each time that
 * event fires, a full rebuild is queued on the dispatcher for when the application is idle. An
 * empty log shows a friendly state with a "No messages to see" message instead of rows. Dispose
 * removes the event subscription.
 */
using Connecter.Components.MessageLogViewer;
using Connecter.Services;
using sybelio.Collections;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;

namespace Connecter.ViewModels.MessageLogViewer
{
    [ExportViewModel("MessageLogViewerViewerViewModel"), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class MessageLogViewerViewerViewModel : BaseViewModel, IInitializableViewModel<IReadOnlyMessageLog>
    {
        private readonly ITextInputDialog mTextInputDialog;
        private readonly IDispatcherService mDispatcherService;

        private IReadOnlyMessageLog mLog;
        private readonly ObservableCollectionEx<MessageLogEntryViewModel> mEntries;
        /// <summary>
        /// A view over mEntries; bindings read from this view, so rows added to mEntries show up in
        /// the sort order set below.
        /// </summary>
        private readonly System.Windows.Data.ListCollectionView mEntriesCollectionView;
        public System.ComponentModel.ICollectionView Entries
        {
            get { return mEntriesCollectionView; }
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        [ImportingConstructor]
        public MessageLogViewerViewerViewModel(ITextInputDialog textInputDialog, IDispatcherService dispatcherService)
        {
            mTextInputDialog = textInputDialog;
            mDispatcherService = dispatcherService;
            mEntries = new ObservableCollectionEx<MessageLogEntryViewModel>();
            mEntriesCollectionView = new System.Windows.Data.ListCollectionView(mEntries);
            // The sort is kept by the view, so rows can be added in any order and still display
            // sorted.
            mEntriesCollectionView.CustomSort = IContainCreatedAtAscSorter.Instance;
            FriendlyStateViewModel = new FriendlyStateViewModel();
        }

        #region Initialization

        public void Initialize(IReadOnlyMessageLog log)
        {
            mLog = log;

            // Rows are built before the handler is attached; messages logged in between are picked
            // up by the next event's full rebuild.
            RefreshMessages();

            mLog.NewMessagesLogged += OnNewMessagesLoggedEventHandler;
        }

        #endregion

        private void RefreshMessages()
        {
            // Each refresh clears and rebuilds every row, so a single new message recreates every
            // entry view model.
            mEntries.Clear();

            // Decides between two states: a log with entries hides the friendly state and adds
            // rows, and an empty log shows it and leaves the list empty.
            if (mLog.Entries.Any())
            {
                FriendlyStateViewModel.Hide();

                foreach (MessageLogViewerEntry entry in mLog.Entries)
                {
                    mEntries.Add(new MessageLogEntryViewModel(mTextInputDialog, entry));
                }
            }
            else
            {
                FriendlyStateViewModel.Show("MessageDialogWarningIconGeometry", "No messages to see");
            }
        }

        #region Event handler

        private void OnNewMessagesLoggedEventHandler(object sender, System.EventArgs e)
        {
            // The rebuild is not run inside the handler; it is queued through the dispatcher
            // service for when the application is idle.
            mDispatcherService.OnApplicationIdleAsync(() => RefreshMessages());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // mLog is null if Initialize was never called, so the check stops dispose from
            // throwing.
            if (mLog != null) { mLog.NewMessagesLogged -= OnNewMessagesLoggedEventHandler; }
        }

        #endregion
    }
}
