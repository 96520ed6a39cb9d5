using System.Linq;

namespace Connecter.Services
{
    /// <summary>
    /// Holds the result obtained from the user interaction for the
    /// EnsureLogInToHostedTeamworkWindow. 
    /// 
    /// If the user cancelled the operation, the AuthenticationType property
    /// will be <see cref="UserAuthenticationType.None"/>, meaning the user
    /// cancelled the operation.
    /// </summary>
    public class HostedTeamworkLogInWindowResult
    {
        /// <summary>
        /// Authentication type that the user wants to use.
        /// 
        /// This MUST be <see cref="UserAuthenticationType.ConnecterUser"/> if
        /// the user is creating a new account or logging in 
        /// into Connecter's hosted teamwork solution.
        /// 
        /// This may be <see cref="UserAuthenticationType.BasicDigest"/> or
        /// <see cref="UserAuthenticationType.BasicMD5"/> if the user is authenticating
        /// with a customer solution.
        /// 
        /// A value of <see cref="UserAuthenticationType.None"/> indicates that the
        /// user haven't selected any hosted teamwork or haven't provided an authentication
        /// type selection.
        /// </summary>
        public UserAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Address for the user accessing the hosted teamwork service.
        /// 
        /// This is only valid if <see cref="AuthenticationType"/> is 
        /// <see cref="UserAuthenticationType.ConnecterUser"/>, and simbolizes the email
        /// being used for logging in or sign up.
        /// 
        /// Otherwise it must be null.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Password for the account to login.
        /// 
        /// This is only valid if <see cref="AuthenticationType"/> is 
        /// <see cref="UserAuthenticationType.ConnecterUser"/>, and simbolizes the password
        /// being used for logging in or sign up.
        /// 
        /// Otherwise it must be null.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Instantiates a default result that indicates the user cancelled the operation.
        /// </summary>
        public HostedTeamworkLogInWindowResult ()
        {
            // A freshly constructed result means the user cancelled. Email and Password stay null
            // unless they are set.
            AuthenticationType = UserAuthenticationType.None;
        }
    }
}
