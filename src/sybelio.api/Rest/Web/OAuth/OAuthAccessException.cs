/*
 * Exception for OAuth access problems, such as OAuthResponse receiving a null response; its
 * constructors only forward to Exception.
 */
using System;

namespace sybelio.api.Rest.Web.OAuth
{
    public class OAuthAccessException : Exception
    {
        public OAuthAccessException()
        { }

        public OAuthAccessException(string message)
            : base(message)
        { }

        public OAuthAccessException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
