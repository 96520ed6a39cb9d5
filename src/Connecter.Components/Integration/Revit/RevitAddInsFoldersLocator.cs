/*
 * Finds Revit add-ins folders for the current user and for the machine. Per-user folders come from
 * the roaming AppData path Autodesk\Revit\Addins. Machine folders come from
 * ProgramData\Autodesk\Revit\Addins under every root drive. Each immediate subdirectory counts as
 * one version folder, and its name becomes the version name. User folders are listed before
 * machine folders, and machine folders follow drive order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
	/// <summary>
	/// Shared gives all importers one instance, which holds no state beyond the file system
	/// service.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRevitAddInsFoldersLocator))]
	class RevitAddInsFoldersLocator : IRevitAddInsFoldersLocator
	{
		private readonly IFileSystem mFileSystem;

		

		static readonly string RevitAddInsFolderSubPath = @"Autodesk\Revit\Addins";

		/// <summary>
		/// Relative path, joined to each drive root later, for example
		/// C:\ProgramData\Autodesk\Revit\Addins.
		/// </summary>
		static readonly string ProgramDataAddInsFolderSubPath = $@"ProgramData\{RevitAddInsFolderSubPath}";

		/// <summary>
		/// Evaluated once, when the type is initialised, from the running user's roaming
		/// ApplicationData folder.
		/// </summary>
		static readonly string AppDataAddInsFolderPath =
			$@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\{RevitAddInsFolderSubPath}";


		[ImportingConstructor]
		public RevitAddInsFoldersLocator(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}


		public DirectoryPath LocateUserAddInsFolderForVersion(string versionName)
		{
			// Only user folders are considered, and the first one whose name contains versionName
			// wins, so "2023" selects folder "2023". The result is null when nothing matches.
			return LocateAllAddInFolders()
				.Where(p => p.AddInFolderType == RevitAddInFolderType.UserAddIns && p.AddInsDirectoryPath.Name.Contains(versionName, true))
				.Select(p => p.AddInsDirectoryPath).FirstOrDefault();
		}

		public IEnumerable<RevitAddInsFolderData> LocateAllAddInFolders()
		{
			// A new list is built on every call, so folders created since the previous call are
			// picked up.
			var folders = new List<RevitAddInsFolderData>();
			GetAUserAddInFolders(folders);
			GetMachineAddInFolders(folders);
			return folders;
		}

		//In Roaming profile
		private void GetAUserAddInFolders(List<RevitAddInsFolderData> addinFolders)
		{
			// A missing AppData folder simply adds nothing.
			if(mFileSystem.DirectoryExists(AppDataAddInsFolderPath))
			{
				
				foreach (var version in mFileSystem.EnumerateDirectories(AppDataAddInsFolderPath, SearchOption.TopDirectoryOnly))
				{
					var dir = version.ToDirectoryPath();
					addinFolders.Add(new RevitAddInsFolderData(dir.Name.ToString(), dir, RevitAddInFolderType.UserAddIns));
				}
			}
			
		}

		//Programdata
		private void GetMachineAddInFolders(List<RevitAddInsFolderData> addinFolders)
		{
			// Every root drive is probed, so a ProgramData tree on D:\ is found as well as on C:\.
			var drivePaths = this.mFileSystem.GetRootDrivePaths();


			foreach (var root in drivePaths)
			{
				var programDataPath = root.GetChildDirectoryPath(ProgramDataAddInsFolderSubPath);
				if (this.mFileSystem.DirectoryExists(programDataPath))
				{
					foreach (var version in mFileSystem.EnumerateDirectories(programDataPath.FullPath,
						SearchOption.TopDirectoryOnly))
					{
						var dir = version.ToDirectoryPath();
						addinFolders.Add(new RevitAddInsFolderData(dir.Name.Value, dir, RevitAddInFolderType.MachineAddIns));
					}
				}
			}
		}
	}
}
