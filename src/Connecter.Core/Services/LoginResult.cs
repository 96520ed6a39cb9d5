/*
 * Login outcome whose properties can be set only inside the class. Successful pairs the given
 * credentials with status Ok. The private constructor leaves Successful and the shared Failed and
 * Canceled instances as the only ways to get a result.
 */
using sybelio.api.Rest;
namespace Connecter.Services
{
    public class LoginResult
    {
        public static LoginResult Successful(UserCredentials userCredentials)
        {
            LoginResult loginResult = new LoginResult();

            loginResult.UserCredentials = userCredentials;
            loginResult.LoginStatus = LoginStatus.Ok;
            return loginResult;
        }

        public UserCredentials UserCredentials { get; private set; }
        public LoginStatus LoginStatus { get; private set; }

        private LoginResult()
        {
        }

        /// <summary>
        /// Shared instances whose UserCredentials stay null, so callers should check LoginStatus
        /// before reading credentials.
        /// </summary>
        public static readonly LoginResult Failed = new LoginResult { LoginStatus = LoginStatus.Failed };
        public static readonly LoginResult Canceled = new LoginResult { LoginStatus = LoginStatus.Canceled };
    }
}
