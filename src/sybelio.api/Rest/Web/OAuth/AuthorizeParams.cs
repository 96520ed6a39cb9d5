namespace sybelio.api.Rest.Web.OAuth
{
    /// <summary>
    /// Maps HttpMethodType to the upper-case verb text used in request lines and in an OAuth 1
    /// signature base string.
    /// </summary>
    public static class HttpMethodTypeExtensions
    {
        /// <summary>
        /// Gets the method as string represented the HttpMethodType.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// string about type or null
        /// </returns>
        public static string GetMethodString(this HttpMethodType type)
        {
            // Cases must stay in step with HttpMethodType; a new member without a case falls
            // through to null.
            switch (type)
            {
                case HttpMethodType.Get:
                    return "GET";

                case HttpMethodType.Post:
                    return "POST";

                case HttpMethodType.Put:
                    return "PUT";

                case HttpMethodType.Delete:
                    return "DELETE";

                case HttpMethodType.Patch:
                    return "PATCH";
            }

            // UnKnown and any value outside the enum end here, so callers must check for null
            // before using the result.
            return null;
        }
    }

    /// <summary>
    /// The login parameters.
    /// </summary>
    public static class OAuthLoginParams
    {
        /// <summary>
        /// Access token from web api.
        /// </summary>
        public const string ACCESS_TOKEN = "AccessToken";

        /// <summary>
        /// Unique UserID.
        /// </summary>
        public const string USER_ID = "UserID";

        /// <summary>
        /// Unlike the other keys, this value is the same upper-case text as its constant name.
        /// </summary>
        public const string USER_CREDENTIALS = "USER_CREDENTIALS";
    }

    /// <summary>
    /// Method of http protocol to be used.
    /// </summary>
    public enum HttpMethodType
    {
        /// <summary>
        /// Zero is the default of an unset field, so an unassigned method type reads as UnKnown.
        /// </summary>
        UnKnown = 0,
        Get = 1,
        Post = 2,
        Put = 3,
        Delete = 4,
        Patch = 5
    }
}
