/*
 * Supplies the right-click menu for one external file, offering four file commands. Each time the
 * menu opens, GetFullPath picks a path for the file, and one shared context holding that path is
 * given to every command that accepts a file-path context.
 */
using Connecter.Model;
using sybelio.IO;
using System.Linq;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal class ExternalFileContextMenuViewModel : CommonContextMenuViewModel
	{
		private readonly IFileSystem mFileSystem;

		private readonly ExternalFileViewModel mExternalFile;

		public ExternalFileContextMenuViewModel(Services.IDispatcherService dispatcherService, ExternalFileViewModel externalFile)
			: base(CommandViewModelFactory.Create<Model.IFilePathContainigCommandContext>(dispatcherService, new Commands.OpenFileWithDefaultProgramCommonCommand(8.0)),
			CommandViewModelFactory.Create<Model.IFilePathContainigCommandContext>(dispatcherService, new Commands.OpenWithCommonCommand(9.0)),
			CommandViewModelFactory.Create<Model.IFilePathContainigCommandContext>(dispatcherService, new Commands.OpenInExplorerCommonCommand(40.0)),
			CommandViewModelFactory.Create<Model.IFilePathContainigCommandContext>(dispatcherService, new Commands.OpenFilePropertiesCommonCommand(50.0)))
		{
			mExternalFile = externalFile;
			// The parent's file system is captured once here and is used for every later existence
			// check.
			mFileSystem = mExternalFile.Parent.FileSystem;
		}

		/// <summary>
		/// Tries four sources in order: the file's own Path, when a directory is set and the file
		/// exists; then the found-in directory joined with the file name; then the first directory
		/// from GetFoundInDirectories; otherwise an empty string.
		/// </summary>
		private string GetFullPath()
		{
			if (mExternalFile.DirectoryFullPath.IsNotNullOrEmpty()
				&& mFileSystem.FileExists((mExternalFile.Path)))
			{
				return mExternalFile.Path;
			}

			if (mExternalFile.FoundInDirectoryFullPath.IsNotNullOrEmpty())
			{
				return mExternalFile.FoundInDirectoryFullPath.GetFilePath(mExternalFile.FileName).FullPath;
			}

			var foundInDirectories = mExternalFile.GetFoundInDirectories();

			return foundInDirectories.Any()
					? foundInDirectories.First().FullPath.GetFilePath(mExternalFile.FileName).FullPath
					: string.Empty;
		}

		protected override void OnContextMenuOpened()
		{
			base.OnContextMenuOpened();

			// The path is recomputed on every opening, so the commands always act on the latest
			// lookup.
			var context = new FilePathContainingCommandContext(GetFullPath());
			foreach (var commandViewModel in ContextMenuCommands.OfType<ICommonCommandViewModel<IFilePathContainigCommandContext>>())
			{
				commandViewModel.SetContext(context);
			}
		}
	}
}
