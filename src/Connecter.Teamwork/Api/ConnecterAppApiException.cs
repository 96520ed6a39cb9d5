using System;

namespace Connecter.Teamwork
{
    /// <summary>
    /// An error the hosted workspace service answered with that has no dedicated exception type.
    /// </summary>
    public class ConnecterAppApiException : Exception
    {
        public ConnecterAppApiException(string message) : base(message)
        {
        }
    }
}
