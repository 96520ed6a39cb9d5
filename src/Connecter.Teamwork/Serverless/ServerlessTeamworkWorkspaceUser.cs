using sybelio.ComponentModel;

namespace Connecter.Teamwork.Serverless
{
    using IO;
    using System;

    /// <summary>
    /// Class ServerlessTeamworkWorkspaceUser.
    /// </summary>
    /// <seealso cref="sybelio.ComponentModel.NotifyingPropertyChangeObject" />
    /// <seealso cref="Connecter.Teamwork.Serverless.IServerlessTeamworkWorkspaceUser" />
    internal class ServerlessTeamworkWorkspaceUser : NotifyingPropertyChangeObject,
        IServerlessTeamworkWorkspaceUser
    {
        /// <summary>
        /// The user name
        /// </summary>
        private string mUserName;
        /// <summary>
        /// The user rights
        /// </summary>
        private TeamworkWorkspaceUserRights mUserRights;

        /// <summary>
        /// Gets the workspace path.
        /// </summary>
        /// <value>The workspace path.</value>
        public DirectoryPath WorkspacePath { get; private set; }

        /// <summary>
        /// Gets the application unique identifier.
        /// </summary>
        /// <value>The application unique identifier.</value>
        public Guid ApplicationGUID { get; private set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get { return mUserName; }
            set
            {
                if (string.Equals(mUserName, value))
                    return;
                OnPropertyChanging(nameof(UserName));
                mUserName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Gets or sets the user rights.
        /// </summary>
        /// <value>The user rights.</value>
        public TeamworkWorkspaceUserRights UserRights
        {
            get { return mUserRights; }
            set
            {
                if (mUserRights == value)
                    return;
                OnPropertyChanging(nameof(UserRights));
                mUserRights = value;
                OnPropertyChanged(nameof(UserRights));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerlessTeamworkWorkspaceUser" /> class.
        /// </summary>
        /// <param name="workspacePath">The workspace path.</param>
        /// <param name="applicationGUID">The application unique identifier.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userRights">The user rights.</param>
        public ServerlessTeamworkWorkspaceUser(DirectoryPath workspacePath, Guid applicationGUID, string userName,
            TeamworkWorkspaceUserRights userRights)
        {
            // Setting through the properties raises change notifications during construction; the
            // setters skip them only when the value equals the field's default.
            UserName = userName;
            UserRights = userRights;
            ApplicationGUID = applicationGUID;
            WorkspacePath = workspacePath;
        }

        /// <summary>
        /// Syncs the with.
        /// </summary>
        /// <param name="user">The user.</param>
        public void SyncWith(ServerlessTeamworkWorkspaceUser user)
        {
            // Copies only the mutable name and rights; the identity pair (workspace path,
            // application GUID) stays as constructed.
            UserName = user.UserName;
            UserRights = user.UserRights;
        }

        /// <summary>
        /// Equalses the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns><c>true</c> if objects are equal, <c>false</c> otherwise.</returns>
        public bool Equals(ITeamworkWorkspaceUser user)
        {
            // Equality is by identity only: same workspace path and application GUID, whatever the
            // name or rights.
            if (user == null)
                return false;
            if (object.ReferenceEquals(this, user))
                return true;
            // Other ITeamworkWorkspaceUser types never compare equal, even with matching path and
            // GUID.
            var u = user as ServerlessTeamworkWorkspaceUser;
            if (u == null)
                return false;
            return WorkspacePath == u.WorkspacePath && ApplicationGUID == u.ApplicationGUID;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ITeamworkWorkspaceUser);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal users hash alike; a null
            // WorkspacePath throws here.
            var hashCode = WorkspacePath.GetHashCode();
            // Multiplying by the prime 397 before XOR keeps swapped field hashes from cancelling;
            // unchecked int overflow just wraps.
            hashCode = (hashCode * 397) ^ ApplicationGUID.GetHashCode();
            return hashCode;
        }
    }
}
