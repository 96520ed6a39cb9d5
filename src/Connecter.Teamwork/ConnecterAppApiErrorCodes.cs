namespace Connecter.Teamwork
{ 
    /// <summary>
    /// Api errors which are returned from the connecter app.
    /// </summary>
    internal static class ConnecterAppApiErrorCodes
    {
        /// <summary>
        /// Authentication error
        /// </summary>
        public const int AuthenticationError = 120;

        /// <summary>
        /// Grant error
        /// </summary>
        public const int InvalidGrant = 127;
    }
}
