namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Provides data access for login credentionals
    /// </summary>
    public interface ILoginCredentialsDataProvider
    {
        /// <summary>
        /// Gets the login details for the specified site.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <returns></returns>
        ILoginCredentials GetLoginDetails(string userID, string siteName);

        /// <summary>
        /// Deletes the login details for the user with the specified userId.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns></returns>
        bool DeleteLoginDetails(string userID);
    }
}
