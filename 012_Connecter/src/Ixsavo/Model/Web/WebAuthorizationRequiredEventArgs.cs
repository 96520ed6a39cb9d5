using System;
using sybelio.api.Rest;

namespace Connecter.Model.Web
{
    /// <summary>
    /// Raised when the web account must be authorized (signed in) again.
    /// </summary>
    public class WebAuthorizationRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Set by the handler when the user gave up signing in; the account manager then cancels
        /// the authorization request.
        /// </summary>
        public bool CancelAuthorization { get; set; }

        /// <summary>
        /// The credentials the handler got from the user, passed on with the authorization request.
        /// </summary>
        public UserCredentials UserCredentials { get; set; }
    }
}
