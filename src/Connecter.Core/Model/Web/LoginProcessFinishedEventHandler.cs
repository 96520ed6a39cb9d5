/*
 * Handler signature for IWebAccountManager.LoginProcessFinished, taking a sender and
 * LoginProcessFinishedEventArgs.
 */
namespace Connecter.Model.Web
{
    public delegate void LoginProcessFinishedEventHandler(object sender, LoginProcessFinishedEventArgs e);
}
