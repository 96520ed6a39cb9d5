/*
 * Records a user's session as a row in the workspace metadata database and keeps that row alive.
 * After construction, Connect checks the account limit and whether another application holds the
 * user's row, then saves the row with an expiry time and stores its ID. It then starts a timer
 * that moves the expiry forward before it lapses. Disposing stops the timer and deletes this
 * user's row for this application, retrying on errors.
 */
namespace Connecter.Teamwork.HostedWorkspace
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Timers;
	using sybelio.Diagnostics;
	using Timer = System.Timers.Timer;

	class HostedWorkspaceActiveConnection : IDisposable
	{
		public long ID { get; private set; }

		public HostedWorkspaceActiveConnection(string applicationGuid, string applicationVersion, int expirationPeriodInMinutes, HostedTeamworkWorkspace worksapce, HostedTeamworkWorkspaceUser user, int maxAccountsCount)
		{
			mUser = user;
			mWorkspace = worksapce;
			mApplicationGuid = applicationGuid;
			mApplicationVersion = applicationVersion;
			mExpirationTimePeriodInMinutes = expirationPeriodInMinutes;
			mMaxAccountsAcount = maxAccountsCount;
		}

		public void Connect()
		{
			using (var ctx = new WorkspaceMetadataDatabaseContext(mWorkspace))
			{
				var now = DateTime.UtcNow;
				var expires = now.AddMinutes(mExpirationTimePeriodInMinutes);
				// A limit of zero or less turns the check off. The count includes every stored row
				// of other users, whatever its Expires value, so a limit of 3 with three such rows
				// throws.
				if (mMaxAccountsAcount > 0)
				{
					var activeConnections = ctx.ActiveConnections.Count(c => c.UserID != mUser.ID);
					if (activeConnections >= mMaxAccountsAcount)
					{
						throw new WorkspaceAccessException("Max accounts limit reached");
					}
				}

				var existingActiveConnection = ctx.ActiveConnections.FirstOrDefault(c => c.UserID == mUser.ID);
				if (existingActiveConnection == null)
				{
					existingActiveConnection = new ActiveConnection(mUser.ID, mUser.Name, mApplicationGuid, mApplicationVersion, expires, now);
					ctx.ActiveConnections.Add(existingActiveConnection);
				}
				else
				{
					// A row held by another application blocks the user until its Expires time has
					// passed, and then this application takes the row over. A row with the same
					// GUID is only refreshed.
					if (existingActiveConnection.ApplicationGUID != mApplicationGuid)
					{
						if (existingActiveConnection.Expires > now)
						{
							throw new WorkspaceAccessException("This account is already in use");
						}
						else
						{
							existingActiveConnection.ApplicationGUID = mApplicationGuid;
							existingActiveConnection.ApplicationVersion = mApplicationVersion;
						}
					}

					existingActiveConnection.ConnectionTime = now;
					existingActiveConnection.Expires = expires;
				}

				ctx.SaveChanges();
				// Read after SaveChanges, so a newly added row is stored before its ID is taken.
				ID = existingActiveConnection.ID;
			}

			// we update ActiveConnection Expires after every .minutes _Expiration - 1 interval
			var interval = mExpirationTimePeriodInMinutes - 1;
			mConnecterExpiresAtUpdateTimer = new Timer();
			// The refresh fires one minute before expiry: a 10-minute period gives 9 × 60000 =
			// 540000 ms, and a 1-minute period gives 0, which falls back to 30000 ms.
			mConnecterExpiresAtUpdateTimer.Interval = interval == 0 ? 30000 : interval * 60000;
			mConnecterExpiresAtUpdateTimer.Elapsed += OnActiveConnectionExpiresAtUpdateTimerElapsedEventHandler;
			mConnecterExpiresAtUpdateTimer.Start();
		}

		// close connection
		void IDisposable.Dispose()
		{
			if (mIsDisposed)
			{
				return;
			}

			mIsDisposed = true;
			// The timer stops before the row is deleted, because a later tick would add the
			// missing row back.
			if (mConnecterExpiresAtUpdateTimer != null)
			{
				mConnecterExpiresAtUpdateTimer.Stop();
				mConnecterExpiresAtUpdateTimer.Dispose();
				mConnecterExpiresAtUpdateTimer = null;
			}

			// Makes up to five attempts with 300 ms between them, and the fifth failure's
			// exception propagates. mIsDisposed is already set, so calling Dispose again does not
			// retry.
			for (var i = 0; i < RemoveConnectionRetriesCount; i++)
			{
				try
				{
					using (var ctx = new WorkspaceMetadataDatabaseContext(mWorkspace))
					{
						// A missing row counts as success.
						var connectionToDelete = ctx.ActiveConnections.FirstOrDefault(c => c.UserID == mUser.ID && c.ApplicationGUID == mApplicationGuid);
						if (connectionToDelete != null)
						{
							ctx.ActiveConnections.Remove(connectionToDelete);
							ctx.SaveChanges();
						}
					}
				}
				catch (Exception)
				{
					if (i == RemoveConnectionRetriesCount - 1)
					{
						throw;
					}

					Thread.Sleep(300);
					continue;
				}

				break;
			}

			GC.SuppressFinalize(this);
		}

		private const int RemoveConnectionRetriesCount = 5;
		private readonly string mApplicationGuid;
		private readonly string mApplicationVersion;
		private readonly int mExpirationTimePeriodInMinutes;
		private readonly HostedTeamworkWorkspace mWorkspace;
		private readonly HostedTeamworkWorkspaceUser mUser;
		private readonly int mMaxAccountsAcount;
		private Timer mConnecterExpiresAtUpdateTimer;
		private bool mIsDisposed;

		// keeps ActiveConnection expires time actual
		private void OnActiveConnectionExpiresAtUpdateTimerElapsedEventHandler(object sender, ElapsedEventArgs e)
		{
			try
			{
				using (var ctx = new WorkspaceMetadataDatabaseContext(mWorkspace))
				{
					var connection = ctx.ActiveConnections.FirstOrDefault(c => c.UserID == mUser.ID && c.ApplicationGUID == mApplicationGuid);
					var expires = DateTime.UtcNow.AddMinutes(mExpirationTimePeriodInMinutes);
					if (connection == null)
					{
						connection = new ActiveConnection(mUser.ID, mUser.Name, mApplicationGuid, mApplicationVersion, expires, DateTime.UtcNow);
						ctx.ActiveConnections.Add(connection);
					}
					else
					{
						connection.Expires = expires;
					}

					ctx.SaveChanges();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while udpating active connection expires at");
			}
		}
	}
}
