using sybelio.api.Rest.Utility;
using sybelio.api.Extensions;

using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.OAuth;

namespace sybelio.api.Rest.DC
{
    /// <summary>
    /// An implementation of the session interface for DC.
    /// </summary>
    public class DcSession : OAuth1Session
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DcSession" /> class.
        /// </summary>
        /// <param name="consumer">The consumer.</param>
        /// <param name="urlProvider">The URL provider.</param>
        /// <param name="loginCreadentialsProvider">The login creadentials provider.</param>
        public DcSession(Consumer consumer, IUrlProvider urlProvider, ILoginCredentialsDataProvider loginCreadentialsProvider)
            : base(consumer, loginCreadentialsProvider, WebServers.DC, string.Empty)
        {
            // The base constructor got an empty authorization URL; it is set here from the
            // provider.
            AuthorizationURL = urlProvider.getUrl(DcUrlKeys.Authorization);

            // Sets the same provider the base constructor already stored.
            CredentialsProvider = loginCreadentialsProvider;
        }

        #endregion
    }
}
