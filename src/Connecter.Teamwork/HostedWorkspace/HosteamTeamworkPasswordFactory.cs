/*
 * Builds Password objects whose stored text is encrypted for the current operating system user
 * with caller-supplied entropy, as UTF-16 text in base64. The decrypting path reports failure
 * through its return value instead of throwing.
 */
using System.Text;
using Connecter.Cryptography;
using Connecter.Security;
using sybelio.Diagnostics;
using System.Security.Cryptography;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal static class HosteamTeamworkPasswordFactory
	{
		public static readonly Encoding Encoding = Encoding.Unicode;

		public static Password Create(string passwordText, byte[] entropy)
		{
			// The encrypted text comes first and the plain text second, matching the order used
			// when decrypting.
			return new Password(Cryptography.Encryptors.CurrentOSUser.EncryptToBase64String(passwordText, Encoding, entropy), passwordText);
		}

		public static bool TryCreateFromEncryptedString(string encryptedPasswordText, byte[] entropy, out Password password)
		{
			try
			{
				password = new Password(encryptedPasswordText, Cryptography.Encryptors.CurrentOSUser.DecryptFromBase64String(encryptedPasswordText, Encoding, entropy));
				return true;
			}
			catch (CryptographicException ex)
			{
				// Only CryptographicException is caught and logged; other errors, such as a
				// malformed base64 string, reach the caller.
				Log.Error(ex, "Error while trying to decript password");
			}

			password = null;
			return false;
		}
	}
}
