using System.Threading.Tasks;

namespace Connecter.AzureAD
{
    /// <summary>
    /// Authentication contract for the Microsoft account used by the app's cloud features.
    /// </summary>
    public interface IAzureService
    {
        /// <summary>
        /// Starts a new authentication flow or returns the existing result if the app is already authenticated.
        /// </summary>
        /// <returns>The result of authentication flow or the existing result if the app is already authenticated.</returns>
        Task<AuthenticateMSAccountResult> AuthenticateAsync();

        /// <summary>
        /// Authentication flow for the OneDrive-backed storage that IOneDriveApi works against.
        /// </summary>
        Task<AuthenticateMSAccountResult> AuthenticateOneDriveAsync();
    }
}
