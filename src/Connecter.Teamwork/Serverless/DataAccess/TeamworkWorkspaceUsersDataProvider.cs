/*
 * Stores each workspace user as its own file in the workspace's users folder. Each file is named
 * after the user's application GUID and holds a small XML document, encoded as UTF-16 bytes and
 * then as Base64 text. Every read goes through GetAll, which parses each file in the folder, so
 * the count, existence and lookup methods rescan the folder on each call. AddNew and Update write
 * through SaveUserToFile, and GetUserFromFile reverses that encoding. Update and Delete find the
 * file by matching its name against the user's GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.Serverless.DataAccess
{
	internal class TeamworkWorkspaceUsersDataProvider
	{
		private readonly IFileSystem mFileSystem;
		/// <summary>
		/// The read and write paths share this encoding, so the bytes inside the Base64 text decode
		/// only with the same encoding that wrote them.
		/// </summary>
		private readonly Encoding mEncoding = new UnicodeEncoding();

		public TeamworkWorkspaceUsersDataProvider(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}

		public int GetUsersCount(DirectoryPath workspacePath)
		{
			var users = GetAll(workspacePath);
			return users.Count();
		}

		public bool ExistsWithUserName(DirectoryPath workspacePath, string userName)
		{
			// Names match regardless of case, so "Ann" and "ANN" count as the same user, as in the
			// duplicate check in AddNew.
			return Exists(workspacePath, u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
		}

		public bool ExistsForApplication(DirectoryPath workspacePath, Guid applicationGuid)
		{
			return Exists(workspacePath, u => u.ApplicationGUID == applicationGuid);
		}

		public IEnumerable<ServerlessTeamworkWorkspaceUser> GetAll(DirectoryPath workspacePath)
		{
			var workspaceUsersFolderPath = GetUsersFolderFullPath(workspacePath);
			if (!mFileSystem.DirectoryExists(workspaceUsersFolderPath))
				return Enumerable.Empty<ServerlessTeamworkWorkspaceUser>();

			var userFiles = mFileSystem.EnumerateFiles(workspaceUsersFolderPath, "*", System.IO.SearchOption.TopDirectoryOnly);
			var userList = new List<ServerlessTeamworkWorkspaceUser>();
			foreach (var file in userFiles)
			{
				// A file that fails to decode or parse is logged and skipped, so one bad file
				// leaves the rest of the list intact instead of failing the whole read.
				try
				{
					var user = GetUserFromFile(workspacePath, file);
					userList.Add(user);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error while reading user file {0}", file);
				}
			}

			return userList;
		}

		public ServerlessTeamworkWorkspaceUser GetForApplication(DirectoryPath workspacePath, Guid applicationGuid)
		{
			return Find(workspacePath, u => u.ApplicationGUID == applicationGuid);
		}

		public void AddNew(DirectoryPath workspacePath, ServerlessTeamworkWorkspaceUser user)
		{
			var workspaceUsersFolderPath = GetUsersFolderFullPath(workspacePath);

			// A freshly created folder holds no users, so the duplicate checks are not run on that
			// path.
			if (!mFileSystem.DirectoryExists(workspaceUsersFolderPath))
			{
				//If folder doesn't exist, create it
				mFileSystem.CreateDirectory(workspaceUsersFolderPath);
			}
			else
			{
				// GetAll returns a filled list, so the two Any calls below scan it in memory
				// without reading the folder again.
				var allUsers = GetAll(workspacePath);
				if (allUsers.Any(u => u.ApplicationGUID == user.ApplicationGUID))
					throw new Exception("This application already has a user for this workspace");
				if (allUsers.Any(u => string.Equals(u.UserName, user.UserName, StringComparison.OrdinalIgnoreCase)))
					throw new Exception(string.Format("User {0} already exists", user.UserName));
			}
			// The file name is the GUID's default string form, which GetUserFilePath later matches
			// without regard to case.
			var newUserFilePath = System.IO.Path.Combine(workspaceUsersFolderPath, user.ApplicationGUID.ToString());

			// If a file for this GUID already exists, the call returns without writing and without
			// raising an error.
			if (!mFileSystem.FileExists(newUserFilePath))
				SaveUserToFile(user, newUserFilePath);
		}

		public void Update(ServerlessTeamworkWorkspaceUser user)
		{
			var userFilePath = GetUserFilePath(user);
			// An empty path means either the users folder is absent or no file name matches the
			// user's GUID.
			if (userFilePath.IsNullOrEmpty())
				throw new Exception(string.Format("Cannot find file to update for user {0}", userFilePath));

			SaveUserToFile(user, userFilePath.FullPath);
		}

		public void Delete(ServerlessTeamworkWorkspaceUser user)
		{
			var userFilePath = GetUserFilePath(user);
			// Deleting a user that has no file does nothing.
			if (!userFilePath.IsNullOrEmpty())
				mFileSystem.DeleteFile(userFilePath.FullPath, false);
		}

		private bool Exists(DirectoryPath workspacePath, Func<ServerlessTeamworkWorkspaceUser, bool> predicate)
		{
			if (!(mFileSystem.DirectoryExists(workspacePath) || mFileSystem.DirectoryExists(GetUsersFolderFullPath(workspacePath))))
				return false;

			var users = GetAll(workspacePath);
			return users.Any(predicate);
		}

		private FilePath GetUserFilePath(ServerlessTeamworkWorkspaceUser user)
		{
			var workspaceUsersFolderPath = GetUsersFolderFullPath(user.WorkspacePath);
			if (!mFileSystem.DirectoryExists(workspaceUsersFolderPath))
				return FilePath.Empty;

			var userFiles = mFileSystem.EnumerateFiles(workspaceUsersFolderPath, "*", System.IO.SearchOption.TopDirectoryOnly);
			// Matching uses only the file name, so no file is opened here.
			var userFile = userFiles.FirstOrDefault(f => string.Equals(System.IO.Path.GetFileName(f), user.ApplicationGUID.ToString(), StringComparison.OrdinalIgnoreCase));
			return FilePath.Create(userFile);
		}

		private ServerlessTeamworkWorkspaceUser Find(DirectoryPath workspacePath, Func<ServerlessTeamworkWorkspaceUser, bool> predicate)
		{
			var users = GetAll(workspacePath);
			return users.FirstOrDefault(predicate);
		}

		private ServerlessTeamworkWorkspaceUser GetUserFromFile(DirectoryPath workspacePath, string fileFullPath)
		{
			//Read document content from file
			var base64 = System.IO.File.ReadAllText(fileFullPath);
			var bytes = Convert.FromBase64String(base64);
			var utf_8String = mEncoding.GetString(bytes);
			//Load document from string content
			var userDocument = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities that the content
			// refers to.
			userDocument.XmlResolver = null;
			userDocument.LoadXml(utf_8String);

			//Create TeamworkWorkspaceUser instance from the document content
			return new ServerlessTeamworkWorkspaceUser(workspacePath,
				Guid.Parse(userDocument.GetElementsByTagName("ApplicationGUID").Item(0).InnerXml),
				userDocument.GetElementsByTagName("UserName").Item(0).InnerText,
				(TeamworkWorkspaceUserRights)Enum.Parse(typeof(TeamworkWorkspaceUserRights), userDocument.GetElementsByTagName("UserRights").Item(0).InnerXml));
		}

		/// <summary>
		/// Slot {0} takes the GUID, {1} the escaped user name and {2} the rights value.
		/// GetUserFromFile reads these back by tag name, taking the first element of each.
		/// </summary>
		private const string UserEntryDocumentContent = "<WorkspaceUser>" +
														  "<ApplicationGUID>{0}</ApplicationGUID>" +
														  "<UserName>{1}</UserName>" +
														  "<UserRights>{2}</UserRights>" +
														  "</WorkspaceUser>";
		private void SaveUserToFile(ServerlessTeamworkWorkspaceUser user, string fileFullPath)
		{
			// Escaping the name stops characters such as & or < from breaking the XML, and reading
			// it back with InnerText undoes the escaping. The rights value is written through the
			// enum's string form, which Enum.Parse accepts on the way back.
			var userDocumentContent = string.Format(UserEntryDocumentContent, user.ApplicationGUID, System.Security.SecurityElement.Escape(user.UserName), user.UserRights);
			var bytes = mEncoding.GetBytes(userDocumentContent);
			var base64String = Convert.ToBase64String(bytes);

			var directoryPath = System.IO.Path.GetDirectoryName(fileFullPath);
			// Creating a missing folder here lets Update write even after the folder has been
			// removed.
			if (!mFileSystem.DirectoryExists(directoryPath))
				mFileSystem.CreateDirectory(directoryPath);

			System.IO.File.WriteAllText(fileFullPath, base64String);
		}

		private string GetUsersFolderFullPath(DirectoryPath workspacePath)
		{
			return WorkspaceManagementUtils.GetUsersFolderPath(workspacePath).FullPath;
		}
	}
}
