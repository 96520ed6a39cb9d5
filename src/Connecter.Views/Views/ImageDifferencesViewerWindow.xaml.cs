/*
 * Runs the image-differences viewer window and, in fullscreen, shows or hides its overlay headers
 * as the mouse moves near the top edge. Initialize must be called after the DataContext holds an
 * IImageDifferencesViewerViewModel; it passes the content source on and subscribes to the view
 * model's changes. OnClosed undoes that subscription and disposes the shared input behavior.
 * Zoom-and-pan image controls join and leave that behavior through their Loaded and Unloaded
 * events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Components;
using Connecter.Controls;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.ViewModels.ImageDifferencesViewer;
using Connecter.ViewModels.MultiImageViewer;

namespace Connecter.Views
{
	/// <summary>
	/// Interaction logic for ImageDifferencesViewerWindow.xaml
	/// </summary>
	public partial class ImageDifferencesViewerWindow : FullScreenWindowBase
	{
		/// <summary>
		/// One behavior serves every loaded ZoomAndPanControl in the window, so it lives as long as
		/// the window and is disposed in OnClosed.
		/// </summary>
		private readonly MultipleZoomAndPanControlInputBehavior mInputBehavior;

		private IImageDifferencesViewerViewModel ViewModel
		{
			get { return DataContext as IImageDifferencesViewerViewModel; }
		}

		/// <summary>
		/// Headers are shown above 20 and hidden below 50, so between the two the current state
		/// holds; at Y = 30 nothing changes.
		/// </summary>
		private const double OverlayHeaderAreaShowSize = 20.0;
		private const double OverlayHeaderAreaHideSize = 50.0;

		public static readonly DependencyProperty ShowOverlayHeadersProperty = DependencyProperty.Register("ShowOverlayHeaders", typeof(bool), typeof(ImageDifferencesViewerWindow), new PropertyMetadata(false));

		/// <summary>
		/// Gets and sets the current view state of the overlays.
		/// </summary>
		public bool ShowOverlayHeaders
		{
			get { return (bool)GetValue(ShowOverlayHeadersProperty); }
			set { SetValue(ShowOverlayHeadersProperty, value); }
		}

		public ImageDifferencesViewerWindow()
		{
			InitializeComponent();
			mInputBehavior = new MultipleZoomAndPanControlInputBehavior(this);
		}

		internal void Initialize(MultipleFilesContentSource source)
		{
			// ViewModel is null unless DataContext is an IImageDifferencesViewerViewModel, and
			// this call then throws.
			ViewModel.Initialize(source);
			ViewModel.PropertyChanged += OnViewModelPropertyChangedEventHandler;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			mInputBehavior.Dispose();

			var viewModel = ViewModel;
			if (viewModel != null)
			{
				// Removes the handler added in Initialize so the view model does not keep calling
				// into a closed window.
				viewModel.PropertyChanged -= OnViewModelPropertyChangedEventHandler;
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			var viewModel = ViewModel;
			// Outside fullscreen the header flag is left untouched.
			if (viewModel != null && viewModel.IsInFullscreen)
			{
				var point = e.GetPosition(this);

				if (point.Y < OverlayHeaderAreaShowSize)
				{
					// With the left button held, as in a drag into the top strip, the headers stay
					// as they are.
					if ((e.LeftButton == MouseButtonState.Released))
					{
						ShowOverlayHeaders = true;
					}

				}
				else if (point.Y > OverlayHeaderAreaHideSize)
				{
					// For example, Y = 60 hides them and Y = 10 with the button released shows
					// them.
					ShowOverlayHeaders = false;
				}
			}
		}

		private void OnToolAreaMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
		{
			// avoid full-screen switch when clicking tools
			e.Handled = true;
		}

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Event handler")]
		private void OnZoomAndPanImageControlLoadedEventHandler(object sender, RoutedEventArgs e)
		{
			// The cast throws if this handler is attached to anything other than a
			// ZoomAndPanControl.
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
				// Elements whose DataContext is not an image item view model get no context menu.
				ItemsContextMenu.Open(element, imageViewModel.CreateContext(ItemsContextMenuCommandExecutionContext.ContextMenu));
			}
		}

		private void OnViewModelPropertyChangedEventHandler([NotNull] object sender, [NotNull] PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IMultiImageViewerViewModel.IsInFullscreen))
			{
				// close headers on entering/exiting fullscreen
				ShowOverlayHeaders = false;
			}
		}
	}
}
