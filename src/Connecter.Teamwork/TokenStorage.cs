/*
 * Holds access tokens per user ID in a thread-safe in-memory map. A later update for the same user
 * overwrites the old token, and an unknown user gets an empty string.
 */
namespace Connecter.Teamwork
{
	using System.Collections.Concurrent;

	class TokenStorage
	{
		public string GetAccessTokenFor(long userID)
		{
			string result = null;
			if (mTokenRegistry.TryGetValue(userID, out result))
			{
				return result;
			}

			return string.Empty;
		}

		public void UpdateAccessToken(long userID, string accessToken)
		{
			mTokenRegistry.AddOrUpdate(userID, accessToken, (long key, string oldValue) => accessToken);
		}
		private readonly ConcurrentDictionary<long, string> mTokenRegistry = new ConcurrentDictionary<long, string>();
	}
}
