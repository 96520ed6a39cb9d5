/*
 * Holds a hosted-workspace user's ID, guid, email, name and sign-in method. Equality and hashing
 * use only the numeric ID, so two instances with the same ID but different names or emails compare
 * equal. UpdateAuthenticationMethod replaces the method and marks the user as changed. Token data
 * is returned only while the method is token-based.
 */
using System;
using Connecter.Authentication;

namespace Connecter.Teamwork
{
	/// <summary>
	/// Represents a user in a <see cref="ITeamworkConnection">hosted teamwork connection</see>.
	/// </summary>
	internal class HostedTeamworkWorkspaceUser : IHostedTeamworkWorkspaceUser
	{
		#region ITeamworkWorkspaceUser Members

		/// <inheritdoc/>
		public long ID { get; private set; }

		/// <inheritdoc/>
		public Guid Guid { get; private set; }

		/// <inheritdoc/>
		public string Email { get; private set; }

		/// <inheritdoc/>
		public string Name { get; set; }

		/// <inheritdoc/>
		public UserAuthenticationMethod AuthenticationMethod { get; private set; }

		/// <inheritdoc/>
		public bool HasAuthenticationUpdates { get; private set; }

		/// <inheritdoc/>
		public HostedTeamworkWorkspaceUser(long id, Guid guid, string email, string name, UserAuthenticationMethod authenticationMethod)
		{
			ID = id;
			Email = email;
			Name = name;
			AuthenticationMethod = authenticationMethod;
			Guid = guid;
		}

		/// <inheritdoc/>
		public void UpdateAuthenticationMethod(UserAuthenticationMethod authenticationMethod)
		{
			// Nothing in this class resets the flag, so it stays true after the first update.
			HasAuthenticationUpdates = true;
			AuthenticationMethod = authenticationMethod;
		}

		/// <inheritdoc/>
		public AccessTokenData GetAccessTokenDataIfAvailable()
		{
			if (AuthenticationMethod.Type == UserAuthenticationMethodType.Token)
			{
				// Only token sign-in carries token data; every other method returns null.
				return AuthenticationMethod.TokenData.AccessTokenData;
			}

			return null;
		}

		#endregion

		#region IEquatable Members

		/// <inheritdoc/>
		public bool Equals(ITeamworkWorkspaceUser user)
		{
			if (user == null)
			{
				return false;
			}

			// Any IHostedTeamworkWorkspaceUser implementation can match, not only this class.
			if (!(user is IHostedTeamworkWorkspaceUser hostedUser))
			{
				return false;
			}

			return EqualsCore(hostedUser);
		}

		#endregion

		#region Object overrides

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			if (!(obj is IHostedTeamworkWorkspaceUser user))
			{
				return false;
			}

			return EqualsCore(user);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Hashing the ID alone keeps equal users, as EqualsCore defines them, in the same hash
			// bucket.
			return ID.GetHashCode();
		}

		#endregion

		#region Private Methods

		private bool EqualsCore(IHostedTeamworkWorkspaceUser user)
		{
			return user.ID == ID;
		}

		#endregion
	}
}
