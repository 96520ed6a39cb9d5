using Connecter.Composition;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Services;
using sybelio.api.Rest;
using sybelio.api.Rest.DC;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.OAuth;
using sybelio.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// The store account, over the store client's session. The login (token and secret) is kept
    /// on the user's row of the store market in the web products database, where the session's
    /// credentials provider finds it again; signing out blanks it there.
    /// </summary>
    [ExportService(ServiceType.Runtime, typeof(IDCWebAccountManager)),
        PartCreationPolicy(CreationPolicy.Shared)]
    internal class DCWebAccountManager : IDCWebAccountManager
    {
        private readonly IDcRestAPI mDcRestApi;
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;
        private readonly IDCWebMarketManager mWebMarketManager;
        private readonly IDispatcherService mDispatcher;
        private readonly object mLock = new object();
        private User mLoggedInUser;
        private string mPendingLoginName;

        public event EventHandler Initialized;
        public event EventHandler UserLoggedIn;
        public event EventHandler UserLoggedOut;
        public event WebAuthorizationRequiredEventHandler WebAuthorizationRequired;
        public event EventHandler<LoginProcessFinishedEventArgs> LoginProcessFinished;

        [ImportingConstructor]
        public DCWebAccountManager(IDcRestAPI dcRestApi, IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider,
            IDCWebMarketManager webMarketManager, IDispatcherService dispatcher)
        {
            mDcRestApi = dcRestApi;
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
            mWebMarketManager = webMarketManager;
            mDispatcher = dispatcher;

            Session.WebAuthorizationRequestedEvent += OnWebAuthorizationRequestedEventHandler;
            Session.WebAuthorizationAcquiredEvent += OnWebAuthorizationAcquiredEventHandler;
            Session.EndSessionLogInEvent += OnEndSessionLogInEventHandler;
        }

        private ISession Session
        {
            get { return mDcRestApi.Session; }
        }

        public bool IsUserLoggedIn
        {
            get { return Session.IsLoggedIn && LoggedInUser != null; }
        }

        public IUser LoggedInUser
        {
            get { lock (mLock) return mLoggedInUser; }
        }

        /// <summary>
        /// Takes up the stored login, if there is one, without asking the user for anything.
        /// Initialized is raised in any case, after UserLoggedIn when a user was restored.
        /// </summary>
        public void Initialize()
        {
            Task.Run(() =>
            {
                try
                {
                    if (!Session.IsLoggedIn)
                    {
                        var credentials = Session.CredentialsProvider.GetLoginDetails(null, WebServers.DC);
                        if (credentials.IsValid())
                            Session.Initialize(credentials);
                    }

                    if (Session.IsLoggedIn && LoadLoggedInUser())
                        RaiseEvent(UserLoggedIn);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while restoring the stored store login");
                }

                RaiseEvent(Initialized);
            });
        }

        /// <summary>
        /// Asks for credentials through WebAuthorizationRequired and signs in with them.
        /// </summary>
        public Task<bool> SignInNewUserAsync()
        {
            return Task.Run(() =>
            {
                if (IsUserLoggedIn)
                    return true;

                Session.LogIn();

                if (Session.IsLoggedIn && LoadLoggedInUser())
                {
                    RaiseEvent(UserLoggedIn);
                    return true;
                }

                return false;
            });
        }

        public Task LogOutUserAsync()
        {
            return Task.Run(() =>
            {
                if (!Session.IsLoggedIn && LoggedInUser == null)
                    return;

                Session.LogOut();

                lock (mLock)
                    mLoggedInUser = null;

                RaiseEvent(UserLoggedOut);
            });
        }

        private void OnWebAuthorizationRequestedEventHandler(object sender, WebAuthorizationRequestedEventArgs args)
        {
            var e = new WebAuthorizationRequiredEventArgs();

            var handler = WebAuthorizationRequired;
            if (handler != null)
                OnDispatcher(() => handler(this, e));
            else
                e.CancelAuthorization = true;

            args.CancelAuthorization = e.CancelAuthorization;
            if (!e.CancelAuthorization)
            {
                object credentials = e.UserCredentials;
                args.Params[OAuthLoginParams.USER_CREDENTIALS] = credentials;
                mPendingLoginName = (credentials as UserCredentials)?.Username ?? string.Empty;
            }
        }

        /// <summary>
        /// Keeps the new token on the row of the store market named after the login, made at the
        /// first login with that name (the market itself is made by the market manager when it is
        /// missing), and hands the row's ID to the session as its user ID.
        /// </summary>
        private void OnWebAuthorizationAcquiredEventHandler(object sender, WebAuthorizationAcquiredEventArgs args)
        {
            var token = (AccessToken)args.Params[OAuthLoginParams.ACCESS_TOKEN];
            var loginName = mPendingLoginName ?? string.Empty;
            IMarket storeMarket;
            mWebMarketManager.GetOrCreateMarket(out storeMarket);

            var userID = mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
            {
                var market = commandContext.GetDataProviderFor<Market>().FirstOrDefault(m => string.Equals(m.Name, WebServers.DC));
                if (market == null)
                    throw new DataWriteException(string.Format("Cannot find the market {0} to store the login in", WebServers.DC));

                var users = commandContext.GetDataProviderFor<User>();
                var marketID = market.ID;
                var user = users.FirstOrDefault(u => u.Market.ID == marketID && u.Name == loginName);
                if (user == null)
                {
                    user = new User { Name = loginName, Market = market };
                    users.Add(user);
                }

                user.OauthToken = token.Token;
                user.OauthTokenSecret = token.TokenSecret;
                commandContext.SaveChanges();

                return user.ID;
            });

            args.Params[OAuthLoginParams.USER_ID] = userID.ToString();
        }

        private void OnEndSessionLogInEventHandler(object sender, EndSessionLogInEventArgs args)
        {
            var status = LoginProcessStatus.Failed;

            if (args.Result != null)
            {
                switch (args.Result.Status)
                {
                    case OAuth1SessionLoginStatus.Successful:
                        status = LoginProcessStatus.Success;
                        break;
                    case OAuth1SessionLoginStatus.UserCancelled:
                    case OAuth1SessionLoginStatus.TimedOut:
                        status = LoginProcessStatus.Canceled;
                        break;
                    case OAuth1SessionLoginStatus.InvalidCredentials:
                        status = LoginProcessStatus.Unauthorized;
                        break;
                }
            }

            OnDispatcher(() => LoginProcessFinished?.Invoke(this, new LoginProcessFinishedEventArgs(status)));
        }

        /// <summary>
        /// Reads the session's user from the web products database and brings its web ID up to
        /// date from the store. Gives false when the row is gone.
        /// </summary>
        private bool LoadLoggedInUser()
        {
            long id;
            if (!long.TryParse(Session.UserID, out id))
                return false;

            var user = mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery(queryContext =>
                queryContext.GetDataProviderFor<User>().FirstOrDefault(u => u.ID == id));

            if (user == null)
                return false;

            try
            {
                var info = mDcRestApi.GetUserInfo();
                if (info != null && user.IDOnWeb != info.userID)
                {
                    mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
                    {
                        var stored = commandContext.GetDataProviderFor<User>().FirstOrDefault(u => u.ID == id);
                        if (stored != null)
                        {
                            stored.IDOnWeb = info.userID;
                            commandContext.SaveChanges();
                        }
                    });

                    user.IDOnWeb = info.userID;
                }
            }
            catch (Exception ex)
            {
                // The stored login stays usable offline; the web ID is refreshed on a later sign-in.
                Log.Error(ex, "Error while reading the store account of user {0}", id);
            }

            lock (mLock)
                mLoggedInUser = user;

            return true;
        }

        private void RaiseEvent(EventHandler handler)
        {
            OnDispatcher(() => handler?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// The work above runs on pool threads, and the handlers show the login dialog and change
        /// bound collections and commands, so the events are raised on the dispatcher thread,
        /// waited for as a direct call is.
        /// </summary>
        private void OnDispatcher(Action action)
        {
            mDispatcher.Invoke(action);
        }
    }
}
