/*
 * Keeps startup data for a workspace in one settings key, stored as JSON encrypted for the current
 * operating system user. It can also re-encrypt a value still held as plain text, and clears the
 * data by writing an empty string.
 */
using sybelio.Diagnostics;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal class StartupDataSetting
	{
		/// <summary>
		/// Setting key that holds both the older plain-text message and the encrypted JSON.
		/// </summary>
		const ushort StartupMessageSettingKey = 2;

		readonly ISettingsProvider mSettingsProvider;

		public StartupDataSetting(ISettingsProvider settingsProvider)
		{
			mSettingsProvider = settingsProvider;
		}

		public void EnctyptData()
		{
			// Change to message is it's still available
			string connectMessage = mSettingsProvider.TryGetStringValue(StartupMessageSettingKey);
			// A non-empty value read as plain text is written back encrypted under the same key.
			if (Connecter.StringUtil.IsNotNullOrEmpty(connectMessage))
				mSettingsProvider.StoreEncryptedForCurrentOSUser_UTF8Encoded(StartupMessageSettingKey, connectMessage);
		}

		public bool HasStartupData()
		{
			// True for any non-empty stored text, whether or not it is encrypted or decrypts.
			return !string.IsNullOrEmpty(mSettingsProvider.TryGetStringValue(StartupMessageSettingKey));
		}

		public StartupData TryGetStartupData()
		{
			return mSettingsProvider.TryGetSettingValueJSON_EncryptedForCurrentOSUser_UTF8Encoded<StartupData>(StartupMessageSettingKey);
		}

		public void SetStartupData(StartupData startupData)
		{
			mSettingsProvider.SetSettingValueJSON_EncryptedForCurrentOSUser_UTF8Encoded(StartupMessageSettingKey, startupData);
		}

		public void CleanStartupData()
		{
			// Writing an empty string keeps the row, so Exists stays true while HasStartupData
			// becomes false.
			mSettingsProvider.SetStringValue(StartupMessageSettingKey, string.Empty);
		}
	}
}
