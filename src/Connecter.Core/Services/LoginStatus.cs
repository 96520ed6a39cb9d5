/*
 * Outcome of a login attempt; Ok is the default value, so an unset status reads as Ok.
 */
namespace Connecter.Services
{
    public enum LoginStatus
    {
        Ok,
        Failed,
        Canceled
    }
}
