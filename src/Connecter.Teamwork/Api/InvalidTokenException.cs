using System;

namespace Connecter.Teamwork
{
    /// <summary>
    /// The access token sent to a service was refused (expired, revoked or malformed).
    /// </summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException(string message) : base(message)
        {
        }
    }
}
