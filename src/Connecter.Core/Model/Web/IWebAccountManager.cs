/*
 * Tracks web account login state: whether a user is signed in, and which user. It raises events
 * for initialization, login, logout, authorization requests and the end of the login process.
 * Initialize is synchronous, and sign-in returns a bool asynchronously.
 */
using System;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.Web
{
    public interface IWebAccountManager
    {
        bool IsUserLoggedIn { get; }
        IUser LoggedInUser { get; }

        event EventHandler Initialized;

        event EventHandler UserLoggedIn;
        event EventHandler UserLoggedOut;

        event WebAuthorizationRequiredEventHandler WebAuthorizationRequired;
        event LoginProcessFinishedEventHandler LoginProcessFinished;


        void Initialize();

        Task<bool> SignInNewUserAsync();
        Task LogOutUserAsync();
    }
}
