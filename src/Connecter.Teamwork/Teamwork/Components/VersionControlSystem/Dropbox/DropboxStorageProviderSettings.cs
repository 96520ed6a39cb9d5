/*
 * Keeps an OAuth2 access token in a workspace-scoped settings section, encrypted with a Rijndael
 * key and IV that are stored base64-encoded in the same section. The key is loaded or generated on
 * first use and then cached. The token is read and decrypted lazily and cached in memory. Setting
 * the token writes it encrypted, or deletes the stored setting when the value is null or empty.
 */
using Connecter.Cryptography;
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
	internal class DropboxStorageProviderSettings
	{
		private const string SettingsSectionID = "b46e9951-dcf9-4ef1-86fd-7c1abe7b5e94";

		private readonly ISettingsProvider mSettingsProvider;

		private RijndaelEncryptionKey mRijndaelKey;

		private string mOAuth2AccessToken;

		public bool HasAccessToken { get { return !OAuth2AccessToken.IsNullOrEmpty(); } }

		private RijndaelEncryptionKey RijndaelKey
		{
			get
			{
				if (mRijndaelKey == null)
				{
					var base64Key = mSettingsProvider.TryGetStringValue( DropboxStorageProviderSettingKeys.Key );
					RijndaelEncryptionKey newGeneratedKey = null;

					if (base64Key.IsNullOrEmpty())
					{
						newGeneratedKey = Encryptors.Rijndael.GenerateEncryptionKey();
						base64Key = newGeneratedKey.Key.ToBase64String();
						mSettingsProvider.SetStringValue( DropboxStorageProviderSettingKeys.Key, base64Key );
					}


					var iv = mSettingsProvider.TryGetStringValue( DropboxStorageProviderSettingKeys.IV );

					// When the key was just generated above, its own IV is reused so that both
					// halves come from the same generation.
					if (iv.IsNullOrEmpty())
					{
						if (newGeneratedKey == null)
							newGeneratedKey = Encryptors.Rijndael.GenerateEncryptionKey();

						iv = newGeneratedKey.IV.ToBase64String();
						mSettingsProvider.SetStringValue( DropboxStorageProviderSettingKeys.IV, iv );
					}

					// This branch runs only when neither value was generated in this call; both
					// are then decoded from the stored base64 strings.
					if (newGeneratedKey == null)
						newGeneratedKey = new RijndaelEncryptionKey( base64Key.DecodeBase64EncodedToBytes(), iv.DecodeBase64EncodedToBytes() );

					mRijndaelKey = newGeneratedKey;
				}

				return mRijndaelKey;
			}
		}

		public string OAuth2AccessToken
		{
			get
			{
				// An empty cache is re-read from settings on each access until a non-empty token
				// is loaded.
				if ( mOAuth2AccessToken.IsNullOrEmpty() )
					mOAuth2AccessToken = mSettingsProvider.TryGetDecryptedRijndael_UTF16Encoded(DropboxStorageProviderSettingKeys.Token, RijndaelKey);
				
				return mOAuth2AccessToken;
			}

			set
			{
				mOAuth2AccessToken = value;

				// Clearing the token removes the stored setting instead of storing an encrypted
				// empty value. The encryption key settings are left in place.
				if ( value.IsNullOrEmpty() )
				{
					mSettingsProvider.DeleteSetting( DropboxStorageProviderSettingKeys.Token );
					return;
				}

				mSettingsProvider.StoreEncryptedRijndael_UTF16Encoded( DropboxStorageProviderSettingKeys.Token, mOAuth2AccessToken, RijndaelKey );
			}
		}

		public DropboxStorageProviderSettings( IHostedTeamworkWorkspace workspace, IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory )
		{
			mSettingsProvider = settingsProviderFactory.CreateSettingsProvider( workspace, SettingsSectionID );
		}

		/// <summary>
		/// Reads the token only for its side effect, which loads and caches both the key and the
		/// token.
		/// </summary>
		public void LoadSettings()
		{
			var cached = this.OAuth2AccessToken;
		}
	}
}
