/*
 * Handler signature for IWebAccountManager.WebAuthorizationRequired, taking a sender and
 * WebAuthorizationRequiredEventArgs.
 */
namespace Connecter.Model.Web
{
    public delegate void WebAuthorizationRequiredEventHandler(object sender, WebAuthorizationRequiredEventArgs e);
}
