/*
 * Creates loading dialogs. Each call builds a LoadingWindow, owned by and centred on the current
 * app's main window, and wraps it in a LoadingDialogService.LoadingDialog together with the
 * dispatcher held by DispatcherObjectBase. Nothing here shows the window; it is passed to the
 * returned ILoadingDialog.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Composition;
using Connecter.Views;

namespace Connecter.Services
{
	/// <summary>
	/// Provides services for the presenting of loading dialogs.
	/// </summary>
	[ExportService(ServiceType.Runtime, typeof(ILoadingDialogPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class LoadingDialogPresenterService : DispatcherObjectBase<ILoadingDialogPresenterService>, ILoadingDialogPresenterService
	{
		/// <summary>
		/// MEF supplies the IDispatcherService, and the base class keeps it as mDispatcher, which
		/// CreateLoadingDialog hands to each dialog.
		/// </summary>
		[ImportingConstructor]
		public LoadingDialogPresenterService(IDispatcherService dispatcher) : base(dispatcher)
		{
		}

		public ILoadingDialog CreateLoadingDialog(string loadingMessage, bool showBorder)
		{
			var loadingWindow = CreateLoadingWindow(loadingMessage, showBorder);

			var dialog = new LoadingDialogService.LoadingDialog(loadingWindow, mDispatcher);

			return dialog;
		}

		private LoadingWindow CreateLoadingWindow(string loadingMessage, bool showBorder)
		{
			// Owner is read from EvleVolication.CurrentDCApp.MainWindow when the window is
			// created, so CenterOwner centres it on that window. ShowBorder simply passes on the
			// caller's flag.
			var loadingWindow = new LoadingWindow(loadingMessage)
			{
				Owner = EvleVolication.CurrentDCApp.MainWindow,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				ShowBorder = showBorder
			};

			return loadingWindow;
		}
	}
}
