namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Contain strings of credentials to login and refresh method.
    /// </summary>
    public interface ILoginCredentials
    {
        /// <summary>
        /// Unique user id.
        /// </summary>
        string UserID { get; set; }

        /// <summary>
        /// Site name.
        /// </summary>
        string SiteName { get; set; }

        /// <summary>
        /// Site Url somee Xurl/.
        /// </summary>
        string SiteURL { get; set; }

        /// <summary>
        /// Nickname to login method
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Password to login method.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Validate credentials are valid.
        /// </summary>
        /// <returns></returns>
        bool IsValid();
    }
}
