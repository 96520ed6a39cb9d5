/*
 * Backs the About screen: it shows the running version and build date, lets the user start an
 * update check and follows the update manager's events to show progress text. It also copies the
 * analytics opt-in into the settings manager. A check starts through CheckForUpdatesCommand, which
 * sets IsWorkingOnUpdates and then calls the update manager. Most event handlers clear that flag
 * and set UpdaterMessage, and clearing the flag re-enables the command and restores its caption.
 * The update manager's current state is read once in the constructor, so an update that is already
 * waiting is reported without a new check.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Composition;
using sybelio.Presentation.WPF.Commands;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    [ExportViewModel("AboutViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AboutViewModel : BaseViewModel
	{
		readonly IFeedbacker mFeedbacker;
        readonly IUpdateManager mUpdateManager;
        readonly ISettingsManager mSettingsManager;

        /// <summary>
        /// These three are assigned in the constructor before any binding can read them, so their
        /// setters raise no change notification.
        /// </summary>
        public string CurrentVersion { get; private set; }

        public string CurrentVersionShort { get; private set; }

        public string BuildDate { get; private set; }

        bool mIsWorkingOnUpdates;

        public bool IsWorkingOnUpdates 
        { 
            get { return mIsWorkingOnUpdates; } 
            // The equality check stops duplicate notifications and skips the command refresh when
            // a handler sends the value the flag already has, for example a failure event arriving
            // while the flag is already false.
            private set 
            {
                if (mIsWorkingOnUpdates == value)
                    return;

                mIsWorkingOnUpdates = value;
                OnPropertyChanged("IsWorkingOnUpdates");

                // Runs after this property's own notification, so the caption and the command
                // state are recomputed from the new value.
                OnIsWorkingOnUpdatesChanged(value);
            }
        }

        /// <summary>
        /// CheckForUpdatesCommandCaption and CanCheckForUpdates both depend on IsWorkingOnUpdates
        /// and have no setters of their own. They must be refreshed here, or the button would keep
        /// its old caption and stay disabled after a check ends.
        /// </summary>
        void OnIsWorkingOnUpdatesChanged(bool newValue)
        {
            // update command caption
            OnPropertyChanged("CheckForUpdatesCommandCaption");
            mCheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

        bool mIsUpdateReadyToInstall;
        /// <summary>
        /// Set to true either in the constructor, when the updater is already in the Ready state,
        /// or on ReadyToBeInstalled; nothing in this class sets it back to false.
        /// </summary>
        public bool IsUpdateReadyToInstall
        {
            get { return mIsUpdateReadyToInstall; }
            private set
            {
                if (mIsUpdateReadyToInstall == value)
                    return;

                mIsUpdateReadyToInstall = value;
                OnPropertyChanged("IsUpdateReadyToInstall");
            }
        }

        string mUpdaterMessage;
        public string UpdaterMessage
        {
            get { return mUpdaterMessage; }
            private set
            {
                if (string.Equals(mUpdaterMessage, value))
                    return;

                mUpdaterMessage = value;
                OnPropertyChanged("UpdaterMessage");
            }
        }

        DelegateCommand mCheckForUpdatesCommand;
        public ICommand CheckForUpdatesCommand { get { return mCheckForUpdatesCommand; } }

        /// <summary>
        /// Sets the busy flag before calling the update manager, so the command is disabled and the
        /// caption reads "Checking ..." before any event can arrive. Only the update event handlers
        /// clear the flag.
        /// </summary>
        private void CheckForUpdatesAction()
        {
            IsWorkingOnUpdates = true;
            mUpdateManager.CheckForUpdate();
        }

        private bool CanCheckForUpdates()
        {
            return !IsWorkingOnUpdates;
        }

        public string CopyrightText
        {
            // Built on every read, so the upper year is the current year at the moment the binding
            // reads it.
            get { return string.Format("© 2008-{0} SybeLio.", DateTime.Now.Year); }
        }

        public string CheckForUpdatesCommandCaption
        {
            get
            {
                if (!IsWorkingOnUpdates)
                    return "Check for updates";

                return "Checking ...";
            }
        }

        DelegateCommand mPromptForFeedbackCommand;
        public ICommand PromptForFeedbackCommand { get { return mPromptForFeedbackCommand; } }

        private void PromptForFeedbackAction()
        {
            OpenFeedbacker();
        }

        private bool CanPromptForFeedback()
        {
            return true;
        }

        DelegateCommand mOpenConnecterWebsiteCommand;
        public ICommand OpenConnecterWebsiteCommand { get { return mOpenConnecterWebsiteCommand; } }

        private void OpenConnecterWebsiteAction()
        {
            WindowsUtils.TryOpenUrl("https://www.sybelio.com/connecter");
        }

        DelegateCommand mOpenSybeLioWebsiteCommand;
        public DelegateCommand OpenSybeLioWebsiteCommand { get { return mOpenSybeLioWebsiteCommand; } }

        private void OpenSybeLioWebsiteAction()
        {
            WindowsUtils.TryOpenUrl("https://www.sybelio.com");
        }

        bool mIsAnonymousUsageStatisticsEnabled;
        /// <summary>
        /// Has a public setter for two-way binding; a real change is written straight to the
        /// settings manager through the change handler below.
        /// </summary>
        public bool IsAnonymousUsageStatisticsEnabled
        {
            get { return mIsAnonymousUsageStatisticsEnabled; }
            set
            {
                if (mIsAnonymousUsageStatisticsEnabled == value)
                    return;

                mIsAnonymousUsageStatisticsEnabled = value;
                OnPropertyChanged("IsAnonymousUsageStatisticsEnabled");

                OnIsAnonymousUsageStatisticsEnabledChanged(value);
            }
        }

        private void OnIsAnonymousUsageStatisticsEnabledChanged(bool newValue)
        {
            mSettingsManager.AllowAnalytics = newValue;
        }

        [ImportingConstructor]
        public AboutViewModel(IFeedbacker feedbacker,
                              IUpdateManager updateManager,
                              ISettingsManager settingsManager,
                              INotificationsQueue notificationsQueue,
                              IApplicationInfoProvider applicationInfoProvider)
		{
			mFeedbacker = feedbacker;
            mUpdateManager = updateManager;
            mSettingsManager = settingsManager;

            // Read once at construction, so an update prepared earlier shows as ready without the
            // user starting a new check.
            var updaterState = mUpdateManager.CurrentState;
            if (updaterState == UpdateState.Ready)
            {
                UpdaterMessage = "Update is available and will be installed on next startup";
                IsUpdateReadyToInstall = true;
            }

            mUpdateManager.UpToDate += OnUpdateManagerUpToDate;
            mUpdateManager.UpdateSuccessful += OnUpdateManagerUpdateSuccessful;
            mUpdateManager.UpdateAvailable += OnUpdateManagerUpdateAvailable;
            mUpdateManager.ReadyToBeInstalled += OnUpdateManagerReadyToBeInstalled;
            mUpdateManager.CheckingFailed += OnUpdateManagerCheckingFailed;
            mUpdateManager.DownloadingFailed += OnUpdateManagerDownloadingFailed;
            mUpdateManager.ExtractingFailed += OnUpdateManagerExtractingFailed;
            mUpdateManager.UpdateFailed += OnUpdateManagerUpdateFailed;

            // The commands are created after the event subscriptions. OnIsWorkingOnUpdatesChanged
            // calls mCheckForUpdatesCommand, so IsWorkingOnUpdates must not be set in this
            // constructor before this line.
            mCheckForUpdatesCommand = new DelegateCommand(CheckForUpdatesAction, CanCheckForUpdates);
            mPromptForFeedbackCommand = new DelegateCommand(PromptForFeedbackAction, CanPromptForFeedback);
            mOpenSybeLioWebsiteCommand = new DelegateCommand(OpenSybeLioWebsiteAction);
            mOpenConnecterWebsiteCommand = new DelegateCommand(OpenConnecterWebsiteAction);

            // Written to the backing field, not the property, so loading the value neither raises
            // a change notification nor writes the same value back to the settings manager.
            mIsAnonymousUsageStatisticsEnabled = mSettingsManager.AllowAnalytics;

            CurrentVersion = applicationInfoProvider.Version.ToString();
            CurrentVersionShort = applicationInfoProvider.Version.ToString(2);
            BuildDate = applicationInfoProvider.BuildDate.ToConnecterDate();
        }

        private void OpenFeedbacker()
        {
            mFeedbacker.Open();
        }

        private void OnUpdateManagerUpToDate(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "You are using the latest version";
        }

        private void OnUpdateManagerUpdateSuccessful(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "Update has been successful";
        }

        /// <summary>
        /// Unlike the other handlers, this one leaves IsWorkingOnUpdates true, so the command stays
        /// disabled until another handler clears the flag.
        /// </summary>
        private void OnUpdateManagerUpdateAvailable(object sender, EventArgs e)
        {
            UpdaterMessage = "Update is available";
        }

        /// <summary>
        /// Sets the same state the constructor sets for UpdateState.Ready, so the screen looks the
        /// same whether the update became ready now or before the screen opened.
        /// </summary>
        private void OnUpdateManagerReadyToBeInstalled(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            IsUpdateReadyToInstall = true;
            UpdaterMessage = "Update is available and will be installed on next startup";
        }

        private void OnUpdateManagerUpdateFailed(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "Update has failed";
        }

        private void OnUpdateManagerDownloadingFailed(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "Could not download update";
        }

        private void OnUpdateManagerExtractingFailed(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "Could not extract downloaded update";
        }

        private void OnUpdateManagerCheckingFailed(object sender, EventArgs e)
        {
            IsWorkingOnUpdates = false;
            UpdaterMessage = "Could not check for update";
        }
    }
}
