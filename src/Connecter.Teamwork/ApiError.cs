namespace Connecter.Teamwork
{
    /// <summary>
    /// Relevant connecter app error codes.
    /// </summary>
    internal enum ApiError
    {
        None,

        // login errors
        InvalidUsernameOrPassword = ConnecterAppApiErrorCodes.AuthenticationError + 1,
        /// <summary>
        /// Fixed value, not derived from ConnecterAppApiErrorCodes.
        /// </summary>
        invalidToken = 124,
    }
}
