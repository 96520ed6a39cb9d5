/*
 * Reads and clears the OAuth token pairs stored on User rows and hands them out as login
 * credentials. Each call runs inside a workspace command or query started through the injected
 * service provider, which supplies the context and the User data provider for that call. Lookup is
 * by numeric user id or, when no id is given, by market name. A miss yields the shared empty
 * credentials object.
 */
using System.ComponentModel.Composition;
using sybelio.api.Rest.Web;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess;
using System.Linq.Expressions;
using System.Linq;
using System;
using Connecter.Model;

namespace Connecter.DataAccess.WebProducts
{
    [Export(typeof(ILoginCredentialsDataProvider))]
    class LoginCredentialsDataProvider : ILoginCredentialsDataProvider
    {
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

        [ImportingConstructor]
        public LoginCredentialsDataProvider(IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider)
        {
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
        }

        public bool DeleteLoginDetails(string userID)
        {
            // int.Parse throws for a null or non-numeric id before any workspace work starts,
            // unlike GetLoginDetails, which uses TryParse.
            int id = int.Parse(userID);

            mWebProductsWorkspaceServiceProvider.StartWorkspaceCommand(commandContext =>
            {
                var userDataProvider = commandContext.GetDataProviderFor<User>();
                var user = userDataProvider.FirstOrDefault(u => u.ID == id);

                if (user != null)
                {
                    // Only the token pair is blanked and the row itself stays; SaveChanges runs
                    // even when no user matched.
                    user.OauthToken = string.Empty;
                    user.OauthTokenSecret = string.Empty;
                }
                commandContext.SaveChanges();
            });

            // The result is true whether or not a user was found.
            return true;
        }

        public ILoginCredentials GetLoginDetails(string userID, string siteName)
        {

            User user = null;
            // With no id, the first user in the named market that has both token and secret set is
            // chosen; a market with no such user gives null and so the empty credentials.
            if (string.IsNullOrEmpty(userID))
            {
                user = mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery(queryContext =>
                            {
                                var userDataProvider = queryContext.GetDataProviderFor<User>();
                                return userDataProvider.Find(u => string.Equals(u.Market.Name, siteName)).FirstOrDefault(u => !string.IsNullOrEmpty(u.OauthToken) && !string.IsNullOrEmpty(u.OauthTokenSecret));
                            });
            }
            else
            {
                int id = -1;


                // A non-numeric id such as "abc" leaves user null, so the caller gets
                // EmptyCredentials.
                if (Int32.TryParse(userID, out id))
                {
                    user = mWebProductsWorkspaceServiceProvider.StartWorkspaceQuery(queryContext =>
                    {
                        var userDataProvider = queryContext.GetDataProviderFor<User>();
                        return userDataProvider.FirstOrDefault(u => u.ID == id);
                    });
                }
            }


            if (user == null)
            {
                return LoginCredentials.EmptyCredentials;
            }

            // The OAuth token is exposed as Username and the secret as Password; site name and URL
            // come from the user's market.
            var credentials = new LoginCredentials()
                                {
                                    UserID = user.ID.ToString(),
                                    Username = user.OauthToken,
                                    Password = user.OauthTokenSecret,
                                    SiteName = user.Market.Name,
                                    SiteURL = user.Market.Website
                                };

            return credentials;
        }
    }

    class LoginCredentials : ILoginCredentials
    {
        #region ILoginCredentials Members

        public string Password
        {
            get;
            set;
        }

        public string SiteName
        {
            get;
            set;
        }

        public string SiteURL
        {
            get;
            set;
        }

        public string UserID
        {
            get;
            set;
        }

        public string Username
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// One shared instance with every property null, so IsValid returns false for it.
        /// </summary>
        public static LoginCredentials EmptyCredentials = new LoginCredentials();

        public bool IsValid()
        {
            // Username, password and user id must all be non-empty; the site fields are not
            // checked.
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(UserID);
        }
    }
}
