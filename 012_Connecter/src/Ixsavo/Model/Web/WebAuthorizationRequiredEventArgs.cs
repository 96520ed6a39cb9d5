using System;

namespace Connecter.Model.Web
{
    /// <summary>
    /// Raised when the web account must be authorized (signed in) again.
    /// </summary>
    public class WebAuthorizationRequiredEventArgs : EventArgs
    {
    }
}
