using System;

namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Delegate method called before starting to logout from the service
    /// </summary>
    /// <param name="sender">Object sender of the method calling.</param>
    /// <param name="args">Provides data to delegate method <see cref="BeginSessionLogOutEventArgs"/></param>
    public delegate void BeginSessionLogOutEventHandler(object sender, BeginSessionLogOutEventArgs args);

    /// <summary>
    /// Delegate method called at the end of login process.
    /// </summary>
    /// <param name="sender">Object sender of the method calling.</param>
    /// <param name="args">Provides data to delegate method <see cref="EndSessionLogInEventArgs"/></param>
    public delegate void EndSessionLogInEventHandler(object sender, EndSessionLogInEventArgs args);

    /// <summary>
    /// Delegate method called at the end of logout process.
    /// </summary>
    /// <param name="sender">Object sender of the method calling.</param>
    /// <param name="args">Provides data to delegate method <see cref="EndSessionLogOutEventArgs"/></param>
    public delegate void EndSessionLogOutEventHandler(object sender, EndSessionLogOutEventArgs args);

    /// <summary>
    /// Login data
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Gets loginCredentials provider.
        /// </summary>
        ILoginCredentialsDataProvider CredentialsProvider { get; }
        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        string UserID { get; }
        /// <summary>
        /// Gets the website server.
        /// </summary>
        string Server { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is logged in.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is logged in; otherwise, <c>false</c>.
        /// </value>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Occurs when [web authorization requested].
        /// </summary>
        event WebAuthorizationRequestedEventHandler WebAuthorizationRequestedEvent;

        /// <summary>
        /// Occurs when [web authorization acquired].
        /// </summary>
        event WebAuthorizationAcquiredEventHandler WebAuthorizationAcquiredEvent;

        /// <summary>
        /// Occurs when [being log out].
        /// </summary>
        event BeginSessionLogOutEventHandler BeginSessionLogOutEvent;

        /// <summary>
        /// Occurs when [log out].
        /// </summary>
        event EndSessionLogOutEventHandler EndSessionLogOutEvent;

        /// <summary>
        /// Occurs when [log in].
        /// </summary>
        event EndSessionLogInEventHandler EndSessionLogInEvent;

        /// <summary>
        /// Initializes the current request with LoginCredentials ready for loggin in or buyProduct.
        /// </summary>
        /// <param name="credentials">The login credentials.</param>
        void Initialize(ILoginCredentials credentials);

        /// <summary>
        /// Tries to log in.
        /// </summary>
        /// <returns></returns>
        bool TryLogIn();

        /// <summary>
        /// Logs in.
        /// </summary>
        /// <returns></returns>
        bool LogIn();
        
        /// <summary>
        /// Logs out.
        /// </summary>
        void LogOut();

        /// <summary>
        /// Sign the request.
        /// </summary>
        /// <param name="request">The request.</param>
        void Sign(IWebRequest request);
    }
}
