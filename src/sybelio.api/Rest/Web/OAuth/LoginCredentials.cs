/*
 * Holds a user ID, site name, site URL, username and password. It can check whether the fields
 * needed to log in are present and can render itself as text for diagnostics.
 */
namespace sybelio.api.Rest.Web.OAuth
{
    public class LoginCredentials : sybelio.api.Rest.Web.ILoginCredentials
    {
        #region Fields

        protected string m_siteName;
        protected string m_siteURL;
        protected string m_username;
        protected string m_password;
        #endregion Fields

        #region Constructors

        public LoginCredentials()
        {
        }

        /// <summary>
        /// userID comes first and is stored through its property; the other four arguments go
        /// straight into the protected fields.
        /// </summary>
        public LoginCredentials(string userID, string siteName, string siteURL, string username, string password)
        {
            UserID = userID;
            m_siteName = siteName;
            m_siteURL = siteURL;
            m_username = username;
            m_password = password;
        }

        #endregion Constructors

        #region ILoginCredentials Members

        public string UserID { get; set; }

        public string SiteName
        {
            get { return m_siteName; }
            set { m_siteName = value; }
        }

        public string SiteURL
        {
            get { return m_siteURL; }
            set { m_siteURL = value; }
        }

        public string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        #endregion ILoginCredentials Members

        #region Methods

        /// <summary>
        /// Only UserID, Username and Password must be non-empty; SiteName and SiteURL are not
        /// checked. An instance made with the parameterless constructor is invalid until those
        /// three are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Formats four stored fields in a fixed order; UserID is not part of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("LoginCredentials - SiteName:{0}, SiteURL:{1}, Username:{2}, Password:{3}",
                                 this.SiteName,
                                 this.SiteURL,
                                 this.Username,
                                 this.Password);
        }

        #endregion Methods
    }
}
