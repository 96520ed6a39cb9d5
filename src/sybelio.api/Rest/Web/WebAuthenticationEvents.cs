using sybelio.api.Rest.Web.OAuth;
using System;
using System.Collections.Generic;

namespace sybelio.api.Rest.Web {
    /// <summary>
    /// Argument class base class.
    /// </summary>
    public class ArgsBase : EventArgs {
        /// <summary>
        /// Stores params
        /// </summary>
        public Dictionary<string, object> Params { get; private set; }

        /// <summary>
        /// Params is created here and its setter is private, so it is never null. Values are
        /// untyped objects looked up by string key, so readers must cast them.
        /// </summary>
        public ArgsBase()
            : base() {
            Params = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notify subscribers about the web authorization process.
    /// </summary>
    public class WebAuthrorizationEventArgsBase : ArgsBase {
        /// <summary>
        /// Indicates if the authentication process should be cancelled by the subscriber.
        /// </summary>
        public bool CancelAuthorization { get; set; }

        /// <summary>
        /// CancelAuthorization starts false.
        /// </summary>
        public WebAuthrorizationEventArgsBase()
            : base() {
        }
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notify subscribers that a new authorization process has been started.
    /// </summary>
    public class WebAuthorizationRequestedEventArgs : WebAuthrorizationEventArgsBase {
        public WebAuthorizationRequestedEventArgs()
            : base() {
        }
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notifiy subscribers that the authorization process has successfully been completed and the access token has been acquired.
    /// </summary>
    public class WebAuthorizationAcquiredEventArgs : WebAuthrorizationEventArgsBase {
        public WebAuthorizationAcquiredEventArgs()
            : base() {
        }
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notify subscribers when the session is about to log out.
    /// </summary>
    public class BeginSessionLogOutEventArgs : ArgsBase {
        public BeginSessionLogOutEventArgs()
            : base() {

        }
    }

    /// <summary>
    /// Successful is the first member and so has the value 0, the default; an unassigned status
    /// field reads Successful.
    /// </summary>
    public enum OAuth1SessionLoginStatus {
        /// <summary>
        /// Stores a value that indicates that login succeeded.
        /// </summary>
        Successful,
        /// <summary>
        /// Stores a value that indicates that the login failed due to an unspecified error.
        /// </summary>
        Failed,
        /// <summary>
        /// Stores a value that indicates that the login failed as the user cancled the request.
        /// </summary>
        UserCancelled,
        /// <summary>
        /// Stores a value that indicates that the login failed since the request timed out.
        /// </summary>
        TimedOut,
        /// <summary>
        /// Stores a value that indicates that the server refused the username or password (401).
        /// </summary>
        InvalidCredentials
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notify subscribers when the session has logged out.
    /// </summary>
    public class EndSessionLogOutEventArgs : ArgsBase {
        public EndSessionLogOutEventArgs()
            : base() {

        }
    }

    /// <summary>
    /// Event argument type used in dot connect rest api to notify subscribers when the session has successfully logged in.
    /// </summary>
    public class EndSessionLogInEventArgs : ArgsBase {
        /// <summary>
        /// Stores a value that indicates whether the user has logged in successfully.
        /// </summary>
        public bool HasLoggedIn => this.Result.IsSuccessful;

        /// <summary>
        /// Stores the login result.
        /// </summary>
        public OAuth1SessionLoggerResult Result { get; private set; }

        /// <summary>
        /// result is not checked; if it is null, reading HasLoggedIn throws NullReferenceException.
        /// </summary>
        public EndSessionLogInEventArgs( OAuth1SessionLoggerResult result ) {
            this.Result = result;
        }
    }

    /// <summary>
    /// Class that describes the login result.
    /// </summary>
    public class OAuth1SessionLoggerResult {
        /// <summary>
        /// This is the only factory that sets Token; Exception and ErrorMessage stay null.
        /// </summary>
        public static OAuth1SessionLoggerResult Successful( AccessToken token ) {
            return new OAuth1SessionLoggerResult( token, OAuth1SessionLoginStatus.Successful );
        }

        /// <summary>
        /// status is not checked; IsSuccessful depends only on it, never on Token or ErrorMessage.
        /// </summary>
        public static OAuth1SessionLoggerResult Failed( OAuth1SessionLoginStatus status, string errorMessage ) {
            return new OAuth1SessionLoggerResult( null, status ) {
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Status is always Failed and ErrorMessage stays null, so the reason must be read from
        /// Exception.
        /// </summary>
        public static OAuth1SessionLoggerResult Failed( Exception ex ) {
            return new OAuth1SessionLoggerResult( null, OAuth1SessionLoginStatus.Failed ) {
                Exception = ex
            };
        }

        /// <summary>
        /// Stores the acquired OAuth 1.0 AccessToken.
        /// </summary>
        public AccessToken Token { get; private set; }

        /// <summary>
        /// Stores login status.
        /// </summary>
        public OAuth1SessionLoginStatus Status { get; private set; }

        /// <summary>
        /// Stores exception that was thrown during log in attempt if any.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Stores error message if any.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Any status other than Successful counts as failed, including UserCancelled and TimedOut.
        /// </summary>
        public bool HasFailed => this.IsSuccessful == false;

        public bool IsSuccessful => this.Status == OAuth1SessionLoginStatus.Successful;

        /// <summary>
        /// Private, so results come only from the three factory methods.
        /// </summary>
        private OAuth1SessionLoggerResult( AccessToken token, OAuth1SessionLoginStatus status ) {
            this.Token = token;
            this.Status = status;
        }
    }
}
