/*
 * Signs a user into a Microsoft account through the MSAL public client. It returns the username,
 * ID token, access token and a serialized token cache. AzureADService takes a shared lock, wraps
 * the scopes and any stored token data into params, and runs one AuthenticateMSAccountAction per
 * call. The action hooks cache callbacks that load the stored cache bytes before each cache access
 * and capture them again afterwards. It then tries silent acquisition for the first cached account
 * and falls back to an interactive account picker. AzureServiceImpl exposes the default and
 * app-folder scope sets through IAzureService.
 */
using Connecter.Authentication;
using Connecter.AzureAD;
using System;
using System.Linq;
using Microsoft.Identity.Client;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Connecter.Threading;

namespace Connecter.Teamwork
{
	internal class AuthenticateMSAccountAction
	{
		private readonly IPublicClientApplication mClientApp;
		private readonly AuthenticateMSAccountActionParams mParams;
		/// <summary>
		/// Serialized cache bytes: seeded from the caller's token data, refreshed by OnAfterAccess,
		/// and returned in the result so a later call can pass them back and restore the cache.
		/// </summary>
		private byte[] mSerializedTokenData;

		public AuthenticateMSAccountAction(AuthenticateMSAccountActionParams prms)
		{
			mParams = prms;

            mClientApp = PublicClientApplicationBuilder.Create("YOUR_CLIENT_ID")
               .WithTenantId("common")
               .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
               .Build();

            if (mParams.Token != null)
            {

                mSerializedTokenData = mParams.Token.SerializedToken;

            }
        }

        public async Task<AuthenticateMSAccountResult> ExecuteAsync()
		{
			// The callbacks must be attached before the first token call, or the seeded bytes
			// would never be loaded into the cache.
			HookCallbacks();

			var authenticationResult = await AuthenticateAsync().ConfigureAwait(false);
			// A null result comes back when AuthenticateAsync caught a
			// Connecter.AuthenticationException, and it surfaces here as an
			// InvalidOperationException.
			if (authenticationResult == null)
				throw new InvalidOperationException("Microsoft account sign-in did not complete.");

			return new AuthenticateMSAccountResult(authenticationResult.Account.Username, authenticationResult.IdToken, new AccessTokenData(authenticationResult.AccessToken, mSerializedTokenData));
		}

        private async Task<AuthenticationResult> AuthenticateAsync()
		{
			AuthenticationResult authResult = null;
			bool silentAuthFailed = false;
			try
			{
				authResult = await TryAuthenticateAsync().ConfigureAwait(false);
			}
			catch (Connecter.AuthenticationException)
            {
                silentAuthFailed = true;
			}
			catch (Exception)
			{
				throw;
			}

			// After a failed attempt, the first cached account is removed so a later call does not
			// retry silently with it; authResult stays null.
			if (silentAuthFailed)
			{
				var accounts = await mClientApp.GetAccountsAsync().ConfigureAwait(false);
				var firstAccount = accounts.FirstOrDefault();

				// need to remove user, since the account is not accesible
				// see https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/wiki/Cache-serialization#how-do-i-handle-failed-silent-authentications
				if (firstAccount != null)
					mClientApp.RemoveAsync(firstAccount);
			}

			return authResult;
		}

        private async Task<AuthenticationResult> TryAuthenticateAsync()
		{
			var accounts = await mClientApp.GetAccountsAsync().ConfigureAwait(false);
			var firstAccount = accounts.FirstOrDefault();

			AuthenticationResult authResult = null;
			bool interactionRequired = false;
			try
			{
				// firstAccount is null when the cache holds no account.
				authResult = await mClientApp.AcquireTokenSilent(mParams.Scopes, firstAccount).ExecuteAsync().ConfigureAwait(false);
			}
			catch (MsalUiRequiredException)
			{
				interactionRequired = true;
			}
			catch (Exception)
			{
				throw;
			}

			if (interactionRequired)
			{
				try
				{
					// The cached account is only a hint: Prompt.SelectAccount still shows the
					// picker, so the user can choose another account.
					authResult = await mClientApp.AcquireTokenInteractive(mParams.Scopes)
						.WithAccount(accounts.FirstOrDefault())
						.WithPrompt(Prompt.SelectAccount)
						.ExecuteAsync().ConfigureAwait(false);
				}
				catch (MsalException)
				{
					throw;
				}
			}

			return authResult;
		}

		private void HookCallbacks()
		{
			mClientApp.UserTokenCache.SetBeforeAccess(OnBeforeAccess);
			mClientApp.UserTokenCache.SetAfterAccess(OnAfterAccess);
		}

		private void OnBeforeAccess(TokenCacheNotificationArgs args)
		{
			if (mSerializedTokenData != null)
            {
                args.TokenCache.DeserializeMsalV3(mSerializedTokenData);
            }
		}

		private void OnAfterAccess(TokenCacheNotificationArgs args)
		{
			// Serializes when MSAL reports a change or when nothing was stored yet, so even an
			// unchanged first access yields bytes for the result.
			if (args.HasStateChanged || mSerializedTokenData == null)
			{
                mSerializedTokenData = args.TokenCache.SerializeMsalV3();
			}
		}
	}

	internal class AuthenticateMSAccountActionParams
	{
		public string[] Scopes { get; private set; }
		public AccessTokenData Token { get; private set; }

		/// <summary>
		/// A single scope is wrapped in a one-element array and passed to the array constructor.
		/// </summary>
		public AuthenticateMSAccountActionParams(string scope, AccessTokenData token)
			: this(new[] { scope }, token)
		{
		}

		public AuthenticateMSAccountActionParams(string[] scopes, AccessTokenData token)
		{
			Scopes = scopes;
			Token = token;
		}
	}

	internal static class AzureADService
	{
		private static readonly AsyncLock mLock = new AsyncLock();

        public static Task<AuthenticateMSAccountResult> AuthenticateAsync()
		{
			return AuthenticateAsync(null);
		}

		public static Task<AuthenticateMSAccountResult> AuthenticateAsync(AccessTokenData token)
		{
            return AuthenticateCoreAsync(token, new[] { "user.read" });

        }

        internal static async Task<AuthenticateMSAccountResult> AuthenticateCoreAsync(AccessTokenData token, string[] scopes)
        {
            // The static lock is held until the action finishes, so concurrent sign-ins from all
            // callers run one after another.
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                return await new AuthenticateMSAccountAction(new AuthenticateMSAccountActionParams(scopes, token)).ExecuteAsync().ConfigureAwait(false);
            }
        }
	}

	/// <summary>
	/// Exported to MEF as IAzureService with a shared creation policy, so one instance serves all
	/// imports from a container.
	/// </summary>
	[System.ComponentModel.Composition.Export(typeof(IAzureService))]
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal class AzureServiceImpl : IAzureService
	{
		public Task<AuthenticateMSAccountResult> AuthenticateAsync()
		{
			return AzureADService.AuthenticateAsync();
		}

        public Task<AuthenticateMSAccountResult> AuthenticateOneDriveAsync()
        {
            // No stored token data is passed, so this sign-in starts from an empty cache and
            // requests only the app-folder scope.
            return AzureADService.AuthenticateCoreAsync(null, new []{ "files.readwrite.appfolder" });
        }
    }
}
