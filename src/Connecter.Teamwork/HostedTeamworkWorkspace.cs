using System;
using System.IO;
using Connecter.IO;

namespace Connecter.Teamwork
{
	/// <summary>
	/// Represents a workspace in a <see cref="ITeamworkConnection">hosted teamwork connection</see>.
	/// </summary>
	internal class HostedTeamworkWorkspace : IHostedTeamworkWorkspace, IEquatable<IWorkspace>
	{
		#region ITeamworkWorkspace Members

		public WorkspaceType WorkspaceType
		{
			get { return WorkspaceType.HostedTeamwork; }
		}

		/// <inheritdoc/>
		public TeamworkServerLoginCredentials LoginCredentials { get; private set; }

		/// <inheritdoc/>
		public long ID { get; private set; }

		/// <inheritdoc/>
		public Guid Guid { get; private set; }

		/// <inheritdoc/>
		public string DisplayName
		{
			// Falls back to the server and database text when no name is set, so the display is
			// never empty.
			get
			{
				if (!String.IsNullOrEmpty(WorkspaceName))
				{
					return WorkspaceName;
				}

				return Location;
			}
		}

		/// <inheritdoc/>
		public string WorkspaceName { get; private set; }


		/// <inheritdoc/>
		public string DatabaseName { get; private set; }

		/// <inheritdoc/>
		public string ConnectionString
		{
			// Built on every read, so it follows ChangeDatabaseName and ChangeCredentials at once.
			get
			{
				return LoginCredentials.GetConnectionStringToDatabase(DatabaseName);
			}
		}

		/// <inheritdoc/>
		public string Location
		{
			get
			{
				return String.Format("Server: {0}, Database: {1}", LoginCredentials.Server, DatabaseName);
			}
		}

		/// <inheritdoc/>
		public DirectoryPath LocalWorkspacePath { get; private set; }

		/// <inheritdoc/>
		public FilePath CacheDatabasePath
		{
			// Each cache path is derived from LocalWorkspacePath, so moving that folder moves
			// every cache file with it.
			get { return Path.Combine(LocalWorkspacePath.FullPath, @"Cache\LocalCache.dcdb").ToFilePath(); }
		}

		/// <inheritdoc/>
		public FilePath CacheThumbnailsDatabasePath
		{
			get { return Path.Combine(LocalWorkspacePath.FullPath, @"Cache\LocalCacheThumbnails.dcdb").ToFilePath(); }
		}

		/// <inheritdoc/>
		public FilePath CacheMaterialThumbnailsDatabasePath
		{
			get { return Path.Combine(LocalWorkspacePath.FullPath, @"Cache\LocalCacheMaterialThumbnails.dcdb").ToFilePath(); }
		}

		/// <inheritdoc/>
		public FilePath CacheRevitThumbnailsDatabasePath
		{
			get { return Path.Combine(LocalWorkspacePath.FullPath, @"Cache\LocalCacheRevitThumbnails.dcdb").ToFilePath(); }
		}

		/// <inheritdoc/>
		public IWorkspaceSettingsProvider SettingsProvider { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new hosted teamwork workspace.
		/// </summary>
		/// <param name="loginCredentials"> The login credentials. </param>
		/// <param name="settingsProvider"> The settings provider. </param>
		/// <param name="id"> The workspace identifier. </param>
		/// <param name="guid"> The workspace guid. </param>
		/// <param name="databaseName"> The workspace database name. </param>
		/// <param name="workspaceName"> The workspace name. </param>
		/// <param name="localWorkspacePath"> The local workspace path. </param>
		public HostedTeamworkWorkspace(TeamworkServerLoginCredentials loginCredentials, IWorkspaceSettingsProvider settingsProvider, long id, string guid, string databaseName, string workspaceName, DirectoryPath localWorkspacePath)
		{
			ID = id;
			Guid = guid.ToGuid();
			DatabaseName = databaseName;
			WorkspaceName = workspaceName;
			LocalWorkspacePath = localWorkspacePath;
			LoginCredentials = loginCredentials;
			SettingsProvider = settingsProvider;

			// Settings are loaded from settings.xml in the local workspace folder as soon as the
			// workspace is built, so that folder path is needed up front.
			SettingsProvider.Initialize(localWorkspacePath.GetFilePath("settings.xml").FullPath);
		}

		#endregion

		/// <summary>
		/// Changes Location and therefore equality, which can leave this object in the wrong place
		/// in a hashed collection.
		/// </summary>
		public void ChangeDatabaseName(string newDbName)
		{
			DatabaseName = newDbName;
		}

		public void ChangeCredentials(TeamworkServerLoginCredentials credentials)
		{
			LoginCredentials = credentials;
		}

		#region IEquatable<IWorkspace> Members

		/// <inheritdoc/>
		public bool Equals(IWorkspace workspace)
		{
			if (workspace == null)
			{
				return false;
			}

			if (ReferenceEquals(this, workspace))
			{
				return true;
			}

			var teamworkWorkspace = workspace as HostedTeamworkWorkspace;
			if (teamworkWorkspace == null)
			{
				return false;
			}

			// Two workspaces are equal when they point at the same server and database, whatever
			// their ID or name.
			return string.Equals(Location, teamworkWorkspace.Location);
		}

		#endregion

		#region Object overrides

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return Equals(obj as IWorkspace);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// The hash uses Location, matching equality, so equal workspaces hash alike.
			int hashCode = Location.GetHashCode();
			hashCode = hashCode * 397 ^ WorkspaceType.GetHashCode();
			return hashCode;
		}

		#endregion
	}
}
