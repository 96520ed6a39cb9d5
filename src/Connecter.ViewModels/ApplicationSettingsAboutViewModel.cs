using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.Messaging;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    ///   Represents the view model for the About tab page in the options window.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ApplicationSettingsAboutViewModel")]
    internal class ApplicationSettingsAboutViewModel : BaseViewModel
    {
        #region Fields

        private readonly IUpdateManager mUpdateManager;
        private readonly ISettingsManager mSettingsManager;

        private bool mIsWorkingOnUpdates;
        private bool mIsUpdateReadyToInstall;
        private string mUpdaterMessage;

        private DelegateCommand mCheckForUpdatesCommand;
        private DelegateCommand mPromptForFeedbackCommand;
        private DelegateCommand mOpenConnecterWebsiteCommand;
        private DelegateCommand mOpenSybeLioWebsiteCommand;

        private bool mIsAnonymousUsageStatisticsEnabled;

        #endregion //Fields

        #region Construction

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ApplicationSettingsAboutViewModel" /> class.
        /// </summary>
        [ImportingConstructor]
        public ApplicationSettingsAboutViewModel(INotificationsQueue notificationsQueue, IUpdateManager updateManager,
                                                 ISettingsManager settingsManager, IMessageMediator messageMediator,
                                                 IApplicationInfoProvider applicationInfoProvider)
        {
            mSettingsManager = settingsManager;
            mUpdateManager = updateManager;

            var state = mUpdateManager.CurrentState;
            // A ready update is detected when the page is created because its ReadyToBeInstalled
            // event may already have fired before this view model subscribed.
            if (state == UpdateState.Ready)
            {
                UpdaterMessage = "Update is available and will be installed on next startup";
                IsUpdateReadyToInstall = true;
            }

            // The update manager holds these handlers, so it keeps this instance alive for as long
            // as it is itself alive.
            mUpdateManager.UpToDate += OnUpdateManagerUpToDate;
            mUpdateManager.UpdateSuccessful += OnUpdateManagerUpdateSuccessful;
            mUpdateManager.UpdateAvailable += OnUpdateManagerUpdateAvailable;
            mUpdateManager.ReadyToBeInstalled += OnUpdateManagerReadyToBeInstalled;
            mUpdateManager.CheckingFailed += OnUpdateManagerCheckingFailed;
            mUpdateManager.DownloadingFailed += OnUpdateManagerDownloadingFailed;
            mUpdateManager.ExtractingFailed += OnUpdateManagerExtractingFailed;
            mUpdateManager.UpdateFailed += OnUpdateManagerUpdateFailed;

            mCheckForUpdatesCommand = new DelegateCommand(CheckForUpdatesAction, CanCheckForUpdates);
            mPromptForFeedbackCommand = new DelegateCommand(PromptForFeedbackAction, CanPromptForFeedback);
            mOpenSybeLioWebsiteCommand = new DelegateCommand(OpenSybeLioWebsiteAction);
            mOpenConnecterWebsiteCommand = new DelegateCommand(OpenConnecterWebsiteAction);

            // Reading the backing field directly avoids raising a change and writing the same
            // value back to AllowAnalytics.
            mIsAnonymousUsageStatisticsEnabled = mSettingsManager.AllowAnalytics;

            // Lets other parts of the application open the feedback window through the mediator
            // without holding a reference to this page.
            messageMediator.RegisterHandler(MediatorActionMessages.OpenFeedbacker, OpenFeedbacker);

            CurrentVersion = applicationInfoProvider.Version.ToString();
            CurrentVersionShort = applicationInfoProvider.Version.ToString(2);
            BuildDate = applicationInfoProvider.BuildDate.ToConnecterDate();
        }

        #endregion //Construction

        #region Methods

        /// <summary>
        /// The logs directory path is passed so the feedback window can reach the application logs.
        /// </summary>
        private void OpenFeedbacker()
        {
            Feedbacker.Open(mSettingsManager.LogsDirectory.FullPath);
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
        /// IsWorkingOnUpdates stays true here because the update process continues after an update
        /// is found; a later outcome event clears it.
        /// </summary>
        private void OnUpdateManagerUpdateAvailable(object sender, EventArgs e)
        {
            UpdaterMessage = "Update is available";
        }

        /// <summary>
        /// Every terminal outcome sets IsWorkingOnUpdates to false, which re-enables the check
        /// command and restores its caption.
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

        #endregion //Methods

        #region Properties

        /// <summary>
        ///   Gets the application current version.
        /// </summary>
        /// <value>The application current version.</value>
        public string CurrentVersion { get; private set; }

        /// <summary>
        ///   Gets the application current version in short (Major.Minor) form.
        /// </summary>
        /// <value>The application current version in short form.</value>
        public string CurrentVersionShort { get; private set; }

        /// <summary>
        ///   Gets the build date of the current version.
        /// </summary>
        /// <value>The build date of the current version.</value>
        public string BuildDate { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether updates are being checked for.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if updates are being checked for, otherwise <see langword = "false" />.
        /// </value>
        public bool IsWorkingOnUpdates
        {
            get => mIsWorkingOnUpdates;
            // Changing this value also refreshes the command caption and the check command's
            // enabled state through OnIsWorkingOnUpdatesChanged.
            private set
            {
                if (mIsWorkingOnUpdates == value)
                    return;

                mIsWorkingOnUpdates = value;

                OnPropertyChanged(nameof(IsWorkingOnUpdates));

                OnIsWorkingOnUpdatesChanged(value);
            }
        }

        /// <summary>
        /// Both the caption and CanCheckForUpdates depend on IsWorkingOnUpdates, so each must be
        /// refreshed whenever it changes.
        /// </summary>
        private void OnIsWorkingOnUpdatesChanged(bool newValue)
        {
            OnPropertyChanged(nameof(CheckForUpdatesCommandCaption));

            mCheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///   Gets value indicating whether an update is ready to be installed.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if an update is ready, otherwise <see langword = "false" />.
        /// </value>
        public bool IsUpdateReadyToInstall
        {
            get => mIsUpdateReadyToInstall;
            private set
            {
                if (mIsUpdateReadyToInstall == value)
                    return;

                mIsUpdateReadyToInstall = value;
                OnPropertyChanged(nameof(IsUpdateReadyToInstall));
            }
        }

        /// <summary>
        ///   Gets the updater message.
        /// </summary>
        /// <value>The updater message.</value>
        public string UpdaterMessage
        {
            get => mUpdaterMessage;
            private set
            {
                // Equal messages raise no notification; a repeated outcome therefore leaves the
                // displayed text untouched.
                if (string.Equals(mUpdaterMessage, value))
                    return;

                mUpdaterMessage = value;
                OnPropertyChanged(nameof(UpdaterMessage));
            }
        }

        /// <summary>
        ///   Gets the command used to check for updates asynchronously.
        /// </summary>
        /// <value>The command used to check for updates asynchronously.</value>
        public ICommand CheckForUpdatesCommand => mCheckForUpdatesCommand;

        /// <summary>
        /// The flag is set before the check starts, so the command is disabled before any outcome
        /// event can arrive.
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

        /// <summary>
        ///   Gets the copyright text.
        /// </summary>
        /// <value>The copyright text.</value>
        public string CopyrightText => string.Format("© 2008-{0} SybeLio.", DateTime.Now.Year);

        /// <summary>
        ///   Gets the check for updates command caption.
        /// </summary>
        /// <value>The check for updates command caption.</value>
        public string CheckForUpdatesCommandCaption => IsWorkingOnUpdates ? "Checking ..." : "Check for updates";

        /// <summary>
        ///   Gets the prompt for feedback command.
        /// </summary>
        /// <value>The prompt for feedback command.</value>
        public ICommand PromptForFeedbackCommand => mPromptForFeedbackCommand;


        private void PromptForFeedbackAction()
        {
            OpenFeedbacker();
        }

        private bool CanPromptForFeedback()
        {
            return true;
        }

        /// <summary>
        ///   Gets the command used to open the Connecter web page.
        /// </summary>
        /// <value>The command used to open the Connecter web page.</value>
        public ICommand OpenConnecterWebsiteCommand => mOpenConnecterWebsiteCommand;

        private void OpenConnecterWebsiteAction()
        {
            WindowsUtils.TryOpenUrl("https://www.sybelio.com/connecter");
        }

        /// <summary>
        ///   Gets the command used to open the company web page.
        /// </summary>
        /// <value>The command used to open the company web page.</value>
        public DelegateCommand OpenSybeLioWebsiteCommand => mOpenSybeLioWebsiteCommand;

        private void OpenSybeLioWebsiteAction()
        {
            WindowsUtils.TryOpenUrl("https://www.sybelio.com");
        }

        /// <summary>
        ///   Gets or sets a value indicating whether application's anonymous usage statistics sharing is enabled.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if anonymous usage statistics sharing is enabled; otherwise, <see langword = "false" />.
        /// </value>
        public bool IsAnonymousUsageStatisticsEnabled
        {
            get => mIsAnonymousUsageStatisticsEnabled;
            // A new value is written straight to AllowAnalytics, so the opt-in takes effect
            // without a separate save step on this page.
            set
            {
                if (mIsAnonymousUsageStatisticsEnabled == value)
                    return;

                mIsAnonymousUsageStatisticsEnabled = value;
                
                OnPropertyChanged(nameof(IsAnonymousUsageStatisticsEnabled));

                OnIsAnonymousUsageStatisticsEnabledChanged(value);
            }
        }

        private void OnIsAnonymousUsageStatisticsEnabledChanged(bool newValue)
        {
            mSettingsManager.AllowAnalytics = newValue;
        }
        #endregion //Properties
    }
}
