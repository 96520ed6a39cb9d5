using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.ViewModels;
using Connecter.ViewModels.TileViewer;

namespace Connecter.Views
{
	/// <summary>
	/// Shows one image repeated in rows and columns, through the view model exported as
	/// "TileViewerViewModel"; WindowBase closes it on the view model's close request.
	/// </summary>
	public partial class TileViewerWindow : FullScreenWindowBase
	{
		private ITileViewerViewModel ViewModel
		{
			get { return DataContext as ITileViewerViewModel; }
		}

		public TileViewerWindow()
		{
			InitializeComponent();
		}

		internal void Initialize(FileContentSource contentSource)
		{
			ViewModel.Initialize(contentSource);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (ViewModel != null && ViewModel.OnKeyDown(e))
			{
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		private void OnImageMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
		{
			var context = ViewModel?.TryGetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.ContextMenu);
			if (context != null)
			{
				ItemsContextMenu.Open((FrameworkElement)sender, new ItemsContextMenuCommandsData(context, ItemsContextSpecificCommands.Create()));
			}
		}
	}
}
