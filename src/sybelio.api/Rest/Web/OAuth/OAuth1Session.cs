/*
 * Keeps the OAuth 1 login state for one user and signs outgoing web requests with it. Login tries
 * an existing token first, then credentials held by the credentials provider, and last an
 * interactive, event-driven flow that fetches a token from the authorization URL. Logging out
 * deletes the stored details and clears the token, with begin and end events around it. Being
 * logged in means holding a token with a non-empty string, and Sign adds nothing until that holds.
 */
using sybelio.api.Exceptions;
using sybelio.api.Rest.Exceptions;
using sybelio.api.Rest.Utility;
using System;

namespace sybelio.api.Rest.Web.OAuth
{
    /// <summary>
    /// OAuth 1 Session
    /// </summary>
    public class OAuth1Session : ISession
    {
        #region Events

        public event WebAuthorizationRequestedEventHandler WebAuthorizationRequestedEvent;
        public event WebAuthorizationAcquiredEventHandler WebAuthorizationAcquiredEvent;
        public event BeginSessionLogOutEventHandler BeginSessionLogOutEvent;
        public event EndSessionLogOutEventHandler EndSessionLogOutEvent;
        public event EndSessionLogInEventHandler EndSessionLogInEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// UserID starts empty, so a first TryLogIn asks the credentials provider for details under
        /// an empty user ID and adopts the ID it returns.
        /// </summary>
        public OAuth1Session(Consumer consumer, ILoginCredentialsDataProvider loginCredentialsProvider, string server, string authorizationURL)
        {
            mConsumer = consumer;
            Server = server;
            AuthorizationURL = authorizationURL;
            CredentialsProvider = loginCredentialsProvider;
            UserID = String.Empty;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this session from login credentials
        /// </summary>
        /// <param name="credentials"></param>
        public void Initialize(ILoginCredentials credentials)
        {
            // Throws rather than replacing an existing token; LogOut must run first before the
            // session can be initialized again.
            if (IsLoggedIn)
            {
                throw new RestAPIException("Session is already logged in!");
            }

            if (credentials.IsValid())
            {
                UserID = credentials.UserID;
                AccessToken = new AccessToken(credentials.Username, credentials.Password);
            }
            else
            {
                throw new RestAPIException("Invalid credentials!");
            }
        }

        /// <summary>
        /// Tries the log in.
        /// </summary>
        /// <returns></returns>
        public bool TryLogIn()
        {
            if (IsLoggedIn)
            {
                return true;
            }

            // Stored details are keyed by user ID and server. An existing UserID is kept, and only
            // an empty one is filled from what the provider returns.
            var credentials = CredentialsProvider.GetLoginDetails(UserID, Server);
            if (credentials.IsValid())
            {
                if (String.IsNullOrEmpty(UserID))
                {
                    UserID = credentials.UserID;
                }
                AccessToken = new AccessToken(credentials.Username, credentials.Password);

                return true;
            }

            return LogIn();
        }

        /// <summary>
        /// Logs in user.
        /// </summary>
        /// <returns></returns>
        public bool LogIn()
        {
            return OnWebAuthorizationRequired();
        }

        /// <summary>
        /// Logs out user.
        /// </summary>
        public void LogOut()
        {
            // Begin is raised before anything is cleared, so its handlers still see the current
            // token. The stored details are deleted under the old UserID before it is reset.
            BeginLogOut();
            CredentialsProvider.DeleteLoginDetails(UserID);
            UserID = String.Empty;
            AccessToken = null;
            EndLogOut();
        }

        /// <summary>
        /// Signs the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Sign(IWebRequest request)
        {
            if (!IsLoggedIn)
            {
                return;
            }
            
            HttpMethodType methodType = HttpMethodType.Get;

            // The switch is case-sensitive, so only an exact "POST" maps to Post; any other
            // method, including lowercase "post", is signed as Get.
            switch (request.Method)
            {
                case "POST":
                    {
                        methodType = HttpMethodType.Post;
                        break;
                    }
            }

            // The header is built from the URL, method, consumer, token and the request's
            // parameters as they are at this point.
            var paramCollection = new ParameterCollection(request.Parameters);
            string authorizationHeader = OAuthUtility.GenerateAuthorizationHeader(
                                                null,
                                                request.Url,
                                                methodType,
                                                mConsumer,
                                                AccessToken,
                                                null,
                                                paramCollection.ToArray());

            request.Headers["Authorization"] = authorizationHeader;
        }
        #endregion

        #region Privates

        /// <summary>
        /// Called when web authorization required.
        /// </summary>
        /// <returns></returns>
        private bool OnWebAuthorizationRequired()
        {
            OAuth1SessionLoggerResult result = null;
            bool keepTrying = false;

            try
            {
                var eventArgs = new WebAuthorizationRequestedEventArgs();
                // Invoked without a null check, so a handler must be attached; with none the call
                // throws NullReferenceException and the catch reports a failure. A handler either
                // cancels through CancelAuthorization or supplies credentials under
                // USER_CREDENTIALS.
                WebAuthorizationRequestedEvent(this, eventArgs);
                keepTrying = !eventArgs.CancelAuthorization;

                if (keepTrying)
                {
                    var userCredentials = eventArgs.Params["USER_CREDENTIALS"] as UserCredentials;

                    // GetAccessToken stores the returned token even when the attempt fails. A
                    // failed result leaves keepTrying true, but the final return is still false.
                    result = GetAccessToken(userCredentials);
                    if (result.IsSuccessful)
                    {
                        var paramsOnAcquired = new WebAuthorizationAcquiredEventArgs();
                        paramsOnAcquired.Params.Add("AccessToken", AccessToken);
                        // UserID is sent empty, and the handler must write the real ID back under
                        // the same key. This event also needs an attached handler.
                        paramsOnAcquired.Params.Add("UserID", String.Empty);
                        WebAuthorizationAcquiredEvent(this, paramsOnAcquired);

                        keepTrying = !paramsOnAcquired.CancelAuthorization;

                        if (keepTrying)
                        {
                            // An empty ID throws here. The catch then clears the token, because
                            // result is already set, and reports the exception as the outcome.
                            UserID = (string)paramsOnAcquired.Params["UserID"];
                            if (String.IsNullOrEmpty(UserID))
                            {
                                throw new RestAPISessionException("Cannot store login credentials! UserID is invalid!");
                            }
                        }
                    }
                }

                // Result is null here only when the first handler cancelled, so this records a
                // user cancellation for the end event.
                if (!keepTrying && result == null)
                {
                    result = OAuth1SessionLoggerResult.Failed(OAuth1SessionLoginStatus.UserCancelled, "Cancelled by user");
                }
            }
            catch (System.Exception ex)
            {
                // An exception after a token attempt discards that attempt's token and reports
                // the exception.
                if (result != null)
                {
                    AccessToken = null;
                }
                result = OAuth1SessionLoggerResult.Failed(ex);
                keepTrying = false;
            }

            // The end event is optional. It is raised on every path (success, cancellation or
            // caught exception) with the outcome in result.
            if (EndSessionLogInEvent != null)
            {
                var endSessionLogInEventArgs = new EndSessionLogInEventArgs(result);
                EndSessionLogInEvent(this, endSessionLogInEventArgs);
            }

            // True only when the user did not cancel at either event and the token call succeeded.
            return keepTrying && result != null && result.IsSuccessful;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        private OAuth1SessionLoggerResult GetAccessToken(UserCredentials userCredentials)
        {
            // For DcSession, AuthorizationURL comes from the URL provider rather than from the
            // constructor argument.
            var result = OAuth1SessionLogger.Login(AuthorizationURL, userCredentials);

            AccessToken = result.Token;
            return result;
        }

        
        /// <summary>
        /// Begins the log out.
        /// </summary>
        private void BeginLogOut()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot cause a null invocation.
            var handler = BeginSessionLogOutEvent;
            if (handler != null)
            {
                var args = new BeginSessionLogOutEventArgs();
                args.Params.Add("AccessToken", AccessToken);
                handler(this, args);
            }
        }

        /// <summary>
        /// Ends the log out.
        /// </summary>
        private void EndLogOut()
        {
            var handler = EndSessionLogOutEvent;
            if (handler != null)
            {
                var args = new EndSessionLogOutEventArgs();
                handler(this, args);
            }
        }
        #endregion

        #region Properties

        public string AuthorizationURL { get; protected set; }
        public string UserID { get; protected set; }
        public string Server { get; protected set; }
        public bool IsLoggedIn
        {
            get
            {
                // A token object whose Token string is null or empty counts as logged out, so Sign
                // skips the request and TryLogIn looks for credentials again.
                return (AccessToken != null) && !String.IsNullOrEmpty(AccessToken.Token);
            }
        }
        public ILoginCredentialsDataProvider CredentialsProvider { get; protected set; }

        public AccessToken AccessToken { get; protected set; }

        #endregion

        #region Members

        private readonly Consumer mConsumer;

        #endregion
    }
}
