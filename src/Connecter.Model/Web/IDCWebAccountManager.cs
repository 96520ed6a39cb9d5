using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.Web
{
    /// <summary>
    /// The store account of this program: restores the stored login, signs a user in and out,
    /// and tells when that happens. Initialized is raised once the stored login has been looked
    /// at, whether or not a user was found.
    /// </summary>
    public interface IDCWebAccountManager
    {
        bool IsUserLoggedIn { get; }

        /// <summary>
        /// The signed-in user as stored in the web products database; null when nobody is.
        /// </summary>
        IUser LoggedInUser { get; }

        event EventHandler Initialized;

        event EventHandler UserLoggedIn;

        event EventHandler UserLoggedOut;

        /// <summary>
        /// Asks for the user's credentials when a sign-in needs them; a handler either sets
        /// UserCredentials or sets CancelAuthorization.
        /// </summary>
        event WebAuthorizationRequiredEventHandler WebAuthorizationRequired;

        event EventHandler<LoginProcessFinishedEventArgs> LoginProcessFinished;

        void Initialize();

        /// <summary>
        /// Gives true when a user is signed in at the end.
        /// </summary>
        Task<bool> SignInNewUserAsync();

        Task LogOutUserAsync();
    }
}
