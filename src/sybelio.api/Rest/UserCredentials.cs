/*
 * Holds a username and password that only the constructor sets, since both setters are private.
 */
using sybelio.api.Rest.Web.OAuth;

namespace sybelio.api.Rest {
    public class UserCredentials {
        public string Username { get; private set; }
        public string Password { get; private set; }

        public UserCredentials( string username, string password ) {
            Username = username;
            Password = password;
        }
    }
}
