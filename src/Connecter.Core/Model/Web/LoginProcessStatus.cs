namespace Connecter.Model.Web
{
    /// <summary>
    /// Failed means an exception occurred, while Unauthorized means the authorization itself was
    /// refused.
    /// </summary>
    public enum LoginProcessStatus
    {
        Success,    // user authorized
        Failed,     // failed due to an exception
        Canceled,   // canceled either by the user or by the application (e.g. due to timeout)
        Unauthorized, // authorization failed
        Captcha,    // the store asks for a captcha before the next try
        Recovered,  // the account was recovered; sign in again
    }
}
