using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Components;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.ViewModels;
using Connecter.ViewModels.MultiImageViewer;

namespace Connecter.Views
{
	/// <summary>
	/// Shows several images in a grid, each zoomed and panned together with the others, through
	/// the view model exported as "MultiImageViewerViewModel".
	/// </summary>
	public partial class MultiImageViewerWindow : FullScreenWindowBase
	{
		private readonly MultipleZoomAndPanControlInputBehavior mInputBehavior;

		private IMultiImageViewerViewModel ViewModel
		{
			get { return DataContext as IMultiImageViewerViewModel; }
		}

		public MultiImageViewerWindow()
		{
			InitializeComponent();
			// One behaviour for every image control, so their zoom and pan stay in step.
			mInputBehavior = new MultipleZoomAndPanControlInputBehavior(this);
		}

		internal void Initialize(MultipleFilesContentSource source, int minImagesCount)
		{
			ViewModel.Initialize(source, minImagesCount);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			mInputBehavior.Dispose();
		}

		private void OnZoomAndPanImageControlLoadedEventHandler(object sender, RoutedEventArgs e)
		{
			mInputBehavior.Add((ZoomAndPanControl)sender);
		}

		private void OnZoomAndPanImageControlUnloadedEventHandler(object sender, RoutedEventArgs e)
		{
			mInputBehavior.Remove((ZoomAndPanControl)sender);
		}

		private void OnZoomAndPanImageControlMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
		{
			var element = (FrameworkElement)sender;
			var imageViewModel = element.DataContext as IMultiImageViewerImageItemViewModel;
			if (imageViewModel != null)
			{
				ItemsContextMenu.Open(element, imageViewModel.CreateContext(ItemsContextMenuCommandExecutionContext.ContextMenu));
			}
		}
	}
}
