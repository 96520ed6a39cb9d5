using System;
using sybelio.api.Rest;

namespace Connecter.Model.Web
{
    /// <summary>
    /// Raised when the web account must be authorized (signed in) again. A handler either sets
    /// CancelAuthorization or hands over the credentials to sign in with.
    /// </summary>
    public class WebAuthorizationRequiredEventArgs : EventArgs
    {
        public bool CancelAuthorization { get; set; }

        public UserCredentials UserCredentials { get; set; }
    }
}
