using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Shared view model for the folders panel header: its add-folder command lets the user pick a
	/// folder and adds it as a new root folder of the library.
	/// </summary>
	[ExportViewModel("RepositoriesPanelHeaderViewModel")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class RepositoriesPanelHeaderViewModel : BaseViewModel
	{
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IRepositoriesApplicationService mRepositoriesApplicationService;

		[ImportingConstructor]
		public RepositoriesPanelHeaderViewModel(IFolderBrowserDialog folderBrowserDialog, IRepositoriesApplicationService repositoriesApplicationService)
		{
			mFolderBrowserDialog = folderBrowserDialog;
			mRepositoriesApplicationService = repositoriesApplicationService;

			AddRootRepositoriesCommand = new DelegateCommand(AddRootRepositoriesCommandAction);
		}

		public DelegateCommand AddRootRepositoriesCommand { get; private set; }

		/// <summary>
		/// A cancelled browser adds nothing. The service reports its own failures (an already added
		/// folder offers to go to it), so only unexpected errors end up in the log.
		/// </summary>
		private async void AddRootRepositoriesCommandAction()
		{
			try
			{
				DirectoryPath folderPath;
				if (!mFolderBrowserDialog.BrowseForFolder("Select folder to add", out folderPath))
					return;

				await mRepositoriesApplicationService.AddRootRepositoriesAsync(new[] { folderPath });
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while adding root folder"));
			}
		}
	}
}
