/*
 * Backs the web account drop-down: it tracks whether the one sybelio account is signed in, runs
 * the sign-in, sign-out and sign-up commands, and keeps a list of notifications about new web
 * products. The account manager's Initialize is called when ApplicationFullyInitializedMessage
 * arrives, and its Initialized event sets mIsDCAccountInitialized, which gates
 * IsSybelioAccountLoggedIn and the command predicates. Events from the account manager and the
 * products-updates manager reach handlers wired in the constructor. Most account changes end in
 * RefreshDCAccountProperties, which re-raises the bound properties and command availability.
 * Sign-in and sign-out run asynchronously, and their busy flags also stop the manager's own
 * logged-in and logged-out events from refreshing a second time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Model.WebProducts.DC;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Shared creation policy: the composition container hands out one instance, so every importer
    /// sees the same account state and notification list.
    /// </summary>
    [global::System.ComponentModel.Composition.PartCreationPolicy(global::System.ComponentModel.Composition.CreationPolicy.Shared)]
    [global::Connecter.Composition.ExportViewModel("WebAccountsViewModel")]
    internal class WebAccountsViewModel: BaseViewModel
    {
        #region Private members

        private readonly IDCWebAccountManager mDCWebAccountManager;
        private readonly IDCWebProductsUpdatesManager mDCWebProductsUpdatesManager;
        private readonly IMessageMediator mMessanger;
        private readonly IDCLoginDialogPresenterService mLoginDialogPresenter;
        private readonly IMessageDialog mMessageDialog;

        /// <summary>
        /// Stays false until the account manager raises Initialized. Until then
        /// IsSybelioAccountLoggedIn reads false and the sign-in and sign-out commands stay
        /// disabled, whatever the manager reports.
        /// </summary>
        private bool mIsDCAccountInitialized;
        /// <summary>
        /// Re-entrancy guard for OnDCWebAuthorizationRequired; it is true while the login dialog
        /// for one request is open.
        /// </summary>
        private bool mIgnoreDCWebAuthorizationRequiredEvents;
        /// <summary>
        /// True between the download-started and download-ended messages; CanSybelioSignOut refuses
        /// while it is set.
        /// </summary>
        private bool mIsDownloadingDataFromWeb;
        /// <summary>
        /// Passed to the login dialog as its initial state. It is set to Failed after a captcha
        /// outcome and to None after logout, recovery or success.
        /// </summary>
        private LoginInitialStatus mLastLoginStatus;

        private bool mIsDropDownOpen;

        private bool mHasConnectionProblem;

        private string mSybelioAccountDisplayName;
        private bool mIsSybelioAccountSigningIn;
        private bool mIsSybelioAccountSigningOut;

        private DelegateCommand mSybelioSignInCommand;
        private DelegateCommand mSybelioSignOutCommand;
        private DelegateCommand mSybelioSignUpCommand;

        /// <summary>
        /// Backing list for WebNotifications. Each item gets its Deleted handler when added and
        /// loses it when removed or cleared.
        /// </summary>
        private readonly ObservableCollection<WebNotificationViewModel> mWebNotifications;
        /// <summary>
        /// View over mWebNotifications that is exposed to the UI; additions and removals in the
        /// list show up in it.
        /// </summary>
        private readonly ListCollectionView mWebNotificationsCollectionView;
        /// <summary>
        /// Counts notification events since the drop-down was last opened. Opening resets it to 0,
        /// while deleting or clearing notifications leaves it unchanged.
        /// </summary>
        private int mUnreadWebNotificationsCount;

        private DelegateCommand mClearWebNotificationsCommand;

        #endregion

        #region Public properties

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                if (mIsDropDownOpen == value) return;
                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
                OnIsDropDownOpenChanged(value);
            }
        }
        private void OnIsDropDownOpenChanged(bool newValue)
        {
            // Only opening does work; closing leaves the notifications and counters as they are.
            if (newValue)
            {
                // Binding to 'ShowWebNotifications' has to be updated because notifications may have been removed since it was last updated.
                OnPropertyChanged("ShowWebNotifications");
                foreach (var notification in mWebNotifications)
                {
                    // Labels like 'x seconds ago' should also be updated.
                    notification.RefreshProperties();
                }
                // Opening the drop-down marks all current notifications as read.
                UnreadWebNotificationsCount = 0;
            }
        }

        public int NumberOfConnectedAccounts
        {
            get
            {
                // Only one account exists, so the count is either 0 or 1.
                if (!IsSybelioAccountLoggedIn) return 0;
                return 1;
            }
        }

        public bool HasConnectionProblem
        {
            get { return mHasConnectionProblem; }
            private set
            {
                if (mHasConnectionProblem == value) return;
                mHasConnectionProblem = value;
                OnPropertyChanged("HasConnectionProblem");
            }
        }

        public bool IsSybelioAccountLoggedIn
        {
            // The && short-circuits, so the manager's IsUserLoggedIn is not read before
            // initialization.
            get { return mIsDCAccountInitialized && mDCWebAccountManager.IsUserLoggedIn; }
        }
        public string SybelioAccountDisplayName
        {
            get { return mSybelioAccountDisplayName; }
            private set
            {
                if (string.Equals(mSybelioAccountDisplayName, value)) return;
                mSybelioAccountDisplayName = value;
                OnPropertyChanged("SybelioAccountDisplayName");
            }
        }
        public bool IsSybelioAccountSigningIn
        {
            get { return mIsSybelioAccountSigningIn; }
            private set
            {
                if (mIsSybelioAccountSigningIn == value) return;
                mIsSybelioAccountSigningIn = value;
                OnPropertyChanged("IsSybelioAccountSigningIn");
                OnIsSybelioAccountSigningInChanged();
            }
        }
        /// <summary>
        /// The caption and the command's CanExecute both depend on the signing-in flag, so both are
        /// refreshed when it changes.
        /// </summary>
        private void OnIsSybelioAccountSigningInChanged()
        {
            OnPropertyChanged("SybelioSignInCommandCaption");

            mSybelioSignInCommand.RaiseCanExecuteChanged();
        }
        public bool IsSybelioAccountSigningOut
        {
            get { return mIsSybelioAccountSigningOut; }
            private set
            {
                if (mIsSybelioAccountSigningOut == value) return;
                mIsSybelioAccountSigningOut = value;
                OnPropertyChanged("IsSybelioAccountSigningOut");
                OnIsSybelioAccountSigningOutChanged();
            }
        }
        /// <summary>
        /// Refreshes the caption binding and the sign-out command's CanExecute, which reads the
        /// signing-out flag.
        /// </summary>
        private void OnIsSybelioAccountSigningOutChanged()
        {
            OnPropertyChanged("SybelioSignOutCommandCaption");

            mSybelioSignOutCommand.RaiseCanExecuteChanged();
        }

        public ICommand SybelioSignInCommand
        {
            get { return mSybelioSignInCommand; }
        }
        /// <summary>
        /// The busy flag is set first so CanSybelioSignIn turns false before the asynchronous
        /// sign-in starts; the drop-down is closed as well.
        /// </summary>
        private void SybelioSignInAction()
        {
            IsSybelioAccountSigningIn = true;
            IsDropDownOpen = false;
            mSybelioSignInCommand.RaiseCanExecuteChanged();
            SignInUser();
        }
        private bool CanSybelioSignIn()
        {
            // Sign-in is allowed only after initialization, while no user is logged in and no
            // sign-in is running.
            return (mIsDCAccountInitialized
                && !IsSybelioAccountLoggedIn
                && !IsSybelioAccountSigningIn);
        }
        public string SybelioSignInCommandCaption
        {
            get { return IsSybelioAccountSigningIn ? "Connecting ..." : "Sign in"; }
        }

        public ICommand SybelioSignOutCommand
        {
            get { return mSybelioSignOutCommand; }
        }
        private void SybelioSignOutAction()
        {
            IsSybelioAccountSigningOut = true;
            IsDropDownOpen = false;
            mSybelioSignOutCommand.RaiseCanExecuteChanged();
            // Both callbacks clear the busy flag and refresh the account state. Only the success
            // path also drops the notifications, since they came from the account now signed out,
            // and re-evaluates ShowWebNotifications.
            mDCWebAccountManager.LogOutUserAsync().CaptureContext().WhenDone(
                () =>
                    {
                        IsSybelioAccountSigningOut = false;
                        ClearWebNotificationsAction();
                        OnPropertyChanged("ShowWebNotifications");
                        RefreshDCAccountProperties();
                    }).OnError(ex =>
                    {
                        // On failure the notifications are kept and only the account state is
                        // refreshed.
                        Log.Error(ex, "exception while trying to sign out of sybelio");
                        IsSybelioAccountSigningOut = false;
                        RefreshDCAccountProperties();
                    });
        }
        private bool CanSybelioSignOut()
        {
            // Besides needing an initialized, logged-in account with no sign-out already running,
            // sign-out is blocked while a web products download is in progress.
            return (mIsDCAccountInitialized
                && !mIsDownloadingDataFromWeb
                && IsSybelioAccountLoggedIn
                && !IsSybelioAccountSigningOut);
        }
        public string SybelioSignOutCommandCaption
        {
            get { return "Sign out"; }
        }

        public ICommand SybelioSignUpCommand
        {
            get { return mSybelioSignUpCommand; }
        }
        private void SybelioSignUpAction()
        {
            // Hands the sign-up page address to WindowsUtils.TryOpenUrl; this command can always
            // execute.
            WindowsUtils.TryOpenUrl("https://www.store.example/partner/ref/PARTNER_REF_ID");
        }
        private bool CanSybelioSignUp()
        {
            return true;
        }

        public ICollectionView WebNotifications
        {
            get { return mWebNotificationsCollectionView; }
        }
        public bool ShowWebNotifications
        {
            // Computed on each read, but its change is raised only at certain points: opening the
            // drop-down, a finished sign-out, and a new item while the drop-down is open.
            get { return mWebNotifications.Count > 0; }
        }
        public string WebNotificationsCountText
        {
            // Example: a count of 1 gives "1 notification", 0 gives "0 notifications", and 3 gives
            // "3 notifications".
            get { return (mWebNotifications.Count == 1 ? "1 notification" : string.Format("{0} notifications", mWebNotifications.Count)); }
        }
        public int UnreadWebNotificationsCount
        {
            get { return mUnreadWebNotificationsCount; }
            private set
            {
                if (mUnreadWebNotificationsCount == value) return;
                mUnreadWebNotificationsCount = value;
                OnPropertyChanged("UnreadWebNotificationsCount");
            }
        }

        #endregion

        #region Public commands

        public ICommand ClearWebNotificationsCommand
        {
            get { return mClearWebNotificationsCommand; }
        }
        /// <summary>
        /// Removes each item's Deleted handler before clearing, then refreshes the count text.
        /// ShowWebNotifications and the unread count are not touched here; the sign-out path raises
        /// ShowWebNotifications itself.
        /// </summary>
        private void ClearWebNotificationsAction()
        {
            foreach (var wnvm in mWebNotifications)
            {
                DisconnectWebNotificationVM(wnvm);
            }
            mWebNotifications.Clear();
            OnPropertyChanged("WebNotificationsCountText");
        }
        private bool CanClearWebNotifications()
        {
            return true;
        }

        #endregion

        #region Constructor

        [global::System.ComponentModel.Composition.ImportingConstructor]
        public WebAccountsViewModel(IDCWebAccountManager dcwebAccountMngr,
                                    IMessageMediator messanger,
                                    IDCLoginDialogPresenterService loginDialogService,
                                    IMessageDialog messageDialog,
                                    IDCWebProductsUpdatesManager webProductsUpdatesManager)
        {
            mDCWebAccountManager = dcwebAccountMngr;
            mMessanger = messanger;
            mLoginDialogPresenter = loginDialogService;
            mMessageDialog = messageDialog;

            // The view wraps this same collection, so no separate synchronization is needed.
            mWebNotifications = new ObservableCollection<WebNotificationViewModel>();
            mWebNotificationsCollectionView = new ListCollectionView(mWebNotifications);

            mSybelioSignInCommand = new DelegateCommand(SybelioSignInAction, CanSybelioSignIn);
            mSybelioSignOutCommand = new DelegateCommand(SybelioSignOutAction, CanSybelioSignOut);
            mSybelioSignUpCommand = new DelegateCommand(SybelioSignUpAction, CanSybelioSignUp);
            mClearWebNotificationsCommand = new DelegateCommand(ClearWebNotificationsAction, CanClearWebNotifications);

            // Messages are routed by string key. ApplicationFullyInitializedMessage starts account
            // initialization, and the download start and end messages toggle whether sign-out is
            // allowed.
            mMessanger.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitialized);
            mMessanger.RegisterHandler("WebProductsDownloadStartedMessage", OnWebProductsDownloadStarted);
            mMessanger.RegisterHandler("WebProductsDownloadEndedMessage", OnWebProductsDownloadEnded);

            // Initialized enables the account features, WebAuthorizationRequired opens the login
            // dialog, and LoginProcessFinished may restart sign-in.
            mDCWebAccountManager.Initialized += OnDCWebInitialized;
            mDCWebAccountManager.WebAuthorizationRequired += OnDCWebAuthorizationRequired;
            mDCWebAccountManager.UserLoggedIn += OnDCWebUserLoggedIn;
            mDCWebAccountManager.UserLoggedOut += OnDCWebUserLoggedOut;
            mDCWebAccountManager.LoginProcessFinished += OnLoginProcessFinishedEventHandler;
            mDCWebProductsUpdatesManager = webProductsUpdatesManager;
            mDCWebProductsUpdatesManager.NewProductsAvailable += OnDCWebNewProductsAvailable;
            mDCWebProductsUpdatesManager.ConnectionLost += OnDCWebConnectionLost;
            mDCWebProductsUpdatesManager.ConnectionRestored += OnDCWebConnectionRestored;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called from the Initialized event. Setting the flag first makes IsSybelioAccountLoggedIn
        /// and the command predicates consult the manager, and the refresh then publishes the
        /// result.
        /// </summary>
        private void InitializeDCAccount()
        {
            mIsDCAccountInitialized = true;
            RefreshDCAccountProperties();
        }
        /// <summary>
        /// The one place that republishes account state: the display name (empty when LoggedInUser
        /// is null), the two derived logged-in properties, and both commands' CanExecute.
        /// </summary>
        private void RefreshDCAccountProperties()
        {
            SybelioAccountDisplayName = (mDCWebAccountManager.LoggedInUser == null) ? string.Empty : mDCWebAccountManager.LoggedInUser.Name;
            OnPropertyChanged(() => NumberOfConnectedAccounts);
            OnPropertyChanged(() => IsSybelioAccountLoggedIn);
            mSybelioSignInCommand.RaiseCanExecuteChanged();
            mSybelioSignOutCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every notification added goes through here, so its Deleted event removes it from the
        /// list.
        /// </summary>
        private void ConnectWebNotificationVM(WebNotificationViewModel wnvm)
        {
            wnvm.Deleted += OnWebNotificationDeleted;
        }
        private void DisconnectWebNotificationVM(WebNotificationViewModel wnvm)
        {
            wnvm.Deleted -= OnWebNotificationDeleted;
        }

        private void SignInUser()
        {
            // The boolean result is not inspected; the refresh reads the manager's state instead.
            // On error the sign-in command is re-enabled and an error dialog is shown, but the
            // account properties are not refreshed.
            mDCWebAccountManager.SignInNewUserAsync().CaptureContext().WhenDone((isSignedIn) =>
            {
                IsSybelioAccountSigningIn = false;
                RefreshDCAccountProperties();
            }).OnError(ex =>
            {
                Log.Error(ex, "exception while trying to sign into sybelio");
                IsSybelioAccountSigningIn = false;
                mSybelioSignInCommand.RaiseCanExecuteChanged();
                global::Connecter.Services.MessageDialogPresenterExtensions.ShowError(mMessageDialog, "Connecter was unable to get to sybelio", "Continue");
            });
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The manager answers with its Initialized event, which is handled by OnDCWebInitialized.
        /// </summary>
        private void OnApplicationFullyInitialized()
        {
            mDCWebAccountManager.Initialize();
        }
        private void OnWebProductsDownloadStarted()
        {
            mIsDownloadingDataFromWeb = true;
            mSybelioSignOutCommand.RaiseCanExecuteChanged();
        }
        private void OnWebProductsDownloadEnded()
        {
            mIsDownloadingDataFromWeb = false;
            mSybelioSignOutCommand.RaiseCanExecuteChanged();
        }

        private void OnDCWebInitialized(object sender, EventArgs e)
        {
            InitializeDCAccount();
        }
        private void OnDCWebAuthorizationRequired(object sender, WebAuthorizationRequiredEventArgs e)
        {
            // A request that arrives while the dialog for an earlier one is still open returns
            // here without setting CancelAuthorization or UserCredentials.
            if (mIgnoreDCWebAuthorizationRequiredEvents) return;

            mIgnoreDCWebAuthorizationRequiredEvents = true;

            // Signing out just in case the user is signed in.
            SybelioSignOutAction();

            // mLastLoginStatus lets the dialog start in the Failed state after a captcha outcome,
            // or fresh with None.
            LoginResult loginResult = mLoginDialogPresenter.Show(mLastLoginStatus);
            // Any status other than Ok cancels the authorization; otherwise the entered
            // credentials go back to the manager through the event args.
            if (loginResult.LoginStatus != LoginStatus.Ok)
            {
                e.CancelAuthorization = true;
            }
            else
            {
                e.UserCredentials = loginResult.UserCredentials;
            }

            // Cleared only after the dialog returns, so the next request is handled again.
            mIgnoreDCWebAuthorizationRequiredEvents = false;
        }
        private void OnDCWebUserLoggedOut(object sender, EventArgs e)
        {
            // A logout resets the dialog state, so the next prompt starts fresh.
            mLastLoginStatus = LoginInitialStatus.None;

            // During a sign-out started here, the completion callback in SybelioSignOutAction does
            // the refresh instead.
            if (!IsSybelioAccountSigningOut)
            {
                RefreshDCAccountProperties();
            }
        }

        private void OnDCWebUserLoggedIn(object sender, EventArgs e)
        {
            // During a sign-in started here, the completion callback in SignInUser does the
            // refresh instead.
            if (!IsSybelioAccountSigningIn)
            {
                RefreshDCAccountProperties();
            }
        }
        private void OnDCWebConnectionLost(object sender, ConnectionLostEventArgs args)
        {
            // HasConnectionProblem simply mirrors the products-updates manager's lost and restored
            // events.
            HasConnectionProblem = true;
        }
        private void OnDCWebConnectionRestored(object sender, ConnectionRestoredEventArgs args)
        {
            HasConnectionProblem = false;
        }
        private void OnDCWebNewProductsAvailable(object sender, NewProductsAvailableEventArgs args)
        {
            // New products are ignored unless a user is logged in and no sign-out is running, so a
            // signed-out account gets no notifications.
            if (!IsSybelioAccountLoggedIn || IsSybelioAccountSigningOut) return;

            string msg = String.Empty;
            int numNewProducts = args.NewProducts.Count();
            // Example: one product gives a message with just its name, three give "3 new products
            // available", and an empty list gives "0 new products available".
            if (numNewProducts == 1)
            {
                msg = string.Format("{0}", args.NewProducts.First().Name);
            }
            else
            {
                msg = string.Format("{0} new products available", numNewProducts);
            }

            var notification = new WebNotificationViewModel(msg, "New product available");
            ConnectWebNotificationVM(notification);
            mWebNotifications.Add(notification);
            // The unread count grows by one per event, not per product.
            UnreadWebNotificationsCount++;
            OnPropertyChanged("WebNotificationsCountText");

            // With the drop-down closed, ShowWebNotifications is refreshed the next time it opens,
            // in OnIsDropDownOpenChanged.
            if (IsDropDownOpen)
            {
                OnPropertyChanged("ShowWebNotifications");
            }
        }

        private void OnWebNotificationDeleted(object sender, EventArgs e)
        {
            // The cast relies on the sender being the WebNotificationViewModel that raised
            // Deleted; any other sender type throws InvalidCastException.
            var vm = (WebNotificationViewModel)sender;
            mWebNotifications.Remove(vm);
            DisconnectWebNotificationVM(vm);
            OnPropertyChanged("WebNotificationsCountText");
        }

        private void OnLoginProcessFinishedEventHandler(object sender, LoginProcessFinishedEventArgs e)
        {
            // Captcha and Recovered both start sign-in again through SignInUser: Captcha makes the
            // next dialog open as Failed, and Recovered as None. Success and any other status only
            // reset the state to None.
            switch (e.Status)
            {
                case LoginProcessStatus.Captcha:
                    mLastLoginStatus = LoginInitialStatus.Failed;
                    SignInUser();
                    break;

                case LoginProcessStatus.Recovered:
                    mLastLoginStatus = LoginInitialStatus.None;
                    SignInUser();
                    break;

                case LoginProcessStatus.Success:
                default:
                    mLastLoginStatus = LoginInitialStatus.None;
                    break;
            }
        }

        #endregion
    }
}
