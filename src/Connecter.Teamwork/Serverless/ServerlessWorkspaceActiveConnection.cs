using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless
{
    using System;

    /// <summary>
    /// Class ServerlessWorkspaceActiveConnection.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class ServerlessWorkspaceActiveConnection : IDisposable
    {
        #region Fields

        /// <summary>
        /// The user
        /// </summary>
        private readonly IServerlessTeamworkWorkspaceUser mUser;
        /// <summary>
        /// The workspace
        /// </summary>
        private readonly IServerlessTeamworkWorkspace mWorkspace;
        /// <summary>
        /// The active connection data provider
        /// </summary>
        private readonly IActiveWorkspaceConnectionsDataProvider mActiveConnectionDataProvider;
        /// <summary>
        /// The connecter expires at update timer
        /// </summary>
        private System.Timers.Timer mConnecterExpiresAtUpdateTimer;

        /// <summary>
        /// The is disposed
        /// </summary>
        private bool mIsDisposed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerlessWorkspaceActiveConnection" /> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="workspace">The workspace.</param>
        /// <param name="activeConnectionDataProvider">The active connection data provider.</param>
        public ServerlessWorkspaceActiveConnection(IServerlessTeamworkWorkspaceUser user,
            IServerlessTeamworkWorkspace workspace,
            IActiveWorkspaceConnectionsDataProvider activeConnectionDataProvider)
        {
            mUser = user;
            mWorkspace = workspace;
            mActiveConnectionDataProvider = activeConnectionDataProvider;
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        public void Connect()
        {
            // Order matters: the seat check runs before registering, so a full workspace throws
            // before any row is written or timer started.
            CheckForAvailableSlots();
            AddConnection();
            StartUpdateTimer();
        }

        /// <summary>
        /// Checks for available slots.
        /// </summary>
        /// <exception cref="Connecter.WorkspaceUsersLimitReachedException"></exception>
        private void CheckForAvailableSlots()
        {
            // Throws WorkspaceUsersLimitReachedException when no seat is free; the caller then
            // holds no registration to remove.
            if (!mActiveConnectionDataProvider.HasAvailableUserSlots(mWorkspace.WorkspacePath, mUser.ApplicationGUID))
                throw new WorkspaceUsersLimitReachedException();
        }

        /// <summary>
        /// Adds the connection.
        /// </summary>
        private void AddConnection()
        {
            // The last argument, 10, is the lease length passed to the provider; the timer below
            // is derived from it.
            mActiveConnectionDataProvider.RegisterOrUpdateActiveConnection(mWorkspace.WorkspacePath,
                mUser.ApplicationGUID,
                mUser.UserName, 10);
        }

        private void StartUpdateTimer()
        {
            // Renews one minute before the 10-minute lease runs out, e.g. 10 - 1 = 9 minutes,
            // 540000 ms.
            var timeIntervalMinutes = 10 - 1;
            mConnecterExpiresAtUpdateTimer = new System.Timers.Timer();
            // If the lease were 1 minute the interval would be 0, which Timer rejects, so it falls
            // back to 30 seconds.
            mConnecterExpiresAtUpdateTimer.Interval = timeIntervalMinutes == 0 ? 30000 : timeIntervalMinutes * 60000;
            mConnecterExpiresAtUpdateTimer.Elapsed += OnExpiresAtUpdateTimerElapsedEventHandler;
            mConnecterExpiresAtUpdateTimer.Start();
        }

        /// <summary>
        /// Called when [expires at update timer elapsed event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnExpiresAtUpdateTimerElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The timer can fire on a thread-pool thread after Dispose stops it, so a disposed
                // connection must not re-register itself.
                if (mIsDisposed)
                    return;

                mActiveConnectionDataProvider.RegisterOrUpdateActiveConnection(mWorkspace.WorkspacePath,
                    mUser.ApplicationGUID,
                    mUser.UserName, 10);
            }
            catch (Exception ex)
            {
                // Errors are only logged because an exception escaping an Elapsed handler is
                // swallowed by the timer; the next tick retries.
                sybelio.Diagnostics.Log.Error(ex, "Error while udpating active connection expires at");
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls are ignored, so the connection row is removed only once.
            if (mIsDisposed)
                return;
            // Removing the row first frees the seat at once instead of waiting for the lease to
            // expire.
            mActiveConnectionDataProvider.RemoveActiveConnection(mWorkspace.WorkspacePath, mUser.ApplicationGUID);
            mConnecterExpiresAtUpdateTimer?.Stop();
            mIsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
