/*
 * Shows the manage-external-files dialog as a single service shared through MEF, with extension
 * checks handed to the assets manager. Show passes the parameters to the base class's
 * ShowWithWindow, which gets its window from CreateWindow. The open and close hooks keep a global
 * UI flag equal to whether the dialog is visible.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components;
using Connecter.Components.ManageExternalFiles;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using Connecter.UI;
using ManageExternalFilesParams = Connecter.Components.ManageExternalFiles.ManageExternalFilesParams;

namespace Connecter.Views.ManageExternalFiles
{
	[Export(typeof(IManageExternalFilesPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ManageExternalFilesPresenterService : DialogPresenterServiceBase<IManageExternalFilesPresenterService, ManageExternalFilesParams>, IManageExternalFilesPresenterService
	{
		private readonly IMaxAssetsManager mMaxAssetsManager;

		#region Constructor

		[ImportingConstructor]
		public ManageExternalFilesPresenterService(IDispatcherService dispatcherService, IMaxAssetsManager maxAssetsManager) : base(dispatcherService)
		{
			mMaxAssetsManager = maxAssetsManager;
		}

		#endregion

		public bool SupportsExtension(FileExtension fileExtension)
		{
			return mMaxAssetsManager.SupportsExtension(fileExtension);
		}

		public void Show(ManageExternalFilesParams prms)
		{
			ShowWithWindow(prms);
		}

		protected override void OnDialogOpened()
		{
			base.OnDialogOpened();

			// The flag is set after the base hook runs and cleared in OnDialogClosed.
			UIState.Instance.IsManageExternalFilesWindowVisible = true;
		}

		protected override void OnDialogClosed()
		{
			base.OnDialogClosed();

			UIState.Instance.IsManageExternalFilesWindowVisible = false;
		}

		protected override Window CreateWindow(ManageExternalFilesParams prms)
		{
			// The application's main window owns each new dialog window, so the dialog stays above
			// it.
			return new ManageExternalFilesWindow(prms)
			{
				Owner = Application.Current.MainWindow,
			};
		}
	}
}
