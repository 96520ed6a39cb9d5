using System;

namespace sybelio.api.Rest.Web
{
    #region WebAuthorization

    /// <summary>
    /// Delegate method for request web authorization process.
    /// </summary>
    /// <param name="sender">Object sender of the method calling.</param>
    /// <param name="args">Provides data to delegate method <see cref="WebAuthorizationRequestedEventArgs"/></param>
    public delegate void WebAuthorizationRequestedEventHandler(object sender, WebAuthorizationRequestedEventArgs args);

    /// <summary>
    /// Delegate method for final results of the web authorization process.
    /// </summary>
    /// <param name="sender">Object sender of the method calling.</param>
    /// <param name="args">Provides data to delegate method <see cref="WebAuthorizationAcquiredEventArgs"/></param>
    public delegate void WebAuthorizationAcquiredEventHandler(object sender, WebAuthorizationAcquiredEventArgs args);

    #endregion
}
