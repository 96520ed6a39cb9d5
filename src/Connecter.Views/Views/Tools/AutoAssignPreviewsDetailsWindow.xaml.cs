/*
 * Details window that shows one auto-assign subview, chosen by the mode passed in: model or image
 * file settings, folders, previews or processing. The subview is added to rootGrid. When its
 * DataContext implements IAutoAssignPreviewsViewModel, the view model can close the window through
 * CloseWindowRequest. A mode matching none of the branches leaves rootGrid without a subview and
 * subscribes nothing.
 */
using System.Windows;
using System.Windows.Threading;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Composition;
using Connecter.ViewModels;

namespace Connecter.Views.Tools
{
	public partial class AutoAssignPreviewsDetailsWindow : AutoAssignPreviewsWindowBase
	{
		public AutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode mode)
		{
			InitializeComponent();

			AutoAssignPreviewsFilesWindowState = mode;

			// Set after the base constructor, so these replace its size; SizeToContent.Height then
			// lets the content decide the height, and folders mode widens the window to 550.
			Width  = 360;
			Height = 660;

			SizeToContent = SizeToContent.Height;

			object  subviewModel = null;

			if (AutoAssignPreviewsFilesWindowState == AutoAssignPreviewsDetailsWindowMode.ModelFiles)
			{
				var filesView = new AutoAssignPreviewsFilesView("AutoAssignPreviews3DFilesSettingsViewModel");
				rootGrid.Children.Add(filesView);
				subviewModel = filesView.DataContext;
			}
			else if (AutoAssignPreviewsFilesWindowState == AutoAssignPreviewsDetailsWindowMode.ImageFiles)
			{
				var filesView = new AutoAssignPreviewsFilesView("AutoAssignPreviewsImageFilesSettingsViewModel");
				rootGrid.Children.Add(filesView);
				subviewModel = filesView.DataContext;
			}
			else if (AutoAssignPreviewsFilesWindowState == AutoAssignPreviewsDetailsWindowMode.Folders)
			{
				var filesView = new AutoAssignPreviewsFoldersView();
				Width = 550;
				rootGrid.Children.Add(filesView);
				subviewModel = filesView.DataContext;
			}
			else if (AutoAssignPreviewsFilesWindowState == AutoAssignPreviewsDetailsWindowMode.Previews)
			{
				var filesView = new AutoAssignPreviewsPreviewsView();
				rootGrid.Children.Add(filesView);
				subviewModel = filesView.DataContext;
			}
			else if (AutoAssignPreviewsFilesWindowState == AutoAssignPreviewsDetailsWindowMode.Processing)
			{
				var processingView = new AutoAssignPreviewsProcessingView();
				rootGrid.Children.Add(processingView);
				subviewModel = processingView.DataContext;
			}

			var autoAssignPreviewsViewmodel = subviewModel as IAutoAssignPreviewsViewModel;
			if (autoAssignPreviewsViewmodel != null)
			{
				autoAssignPreviewsViewmodel.CloseWindowRequest.Raised += (s, e) => Close();
			}
		}

		protected override void NonAeroInitialization()
		{
			// Base runs first here, so these values, 380 by 680, win over any size the base sets.
			base.NonAeroInitialization();

			Width  = 380;
			Height = 680;

			SizeToContent = SizeToContent.Height;
		}
	}
}
