using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.ViewModels;
using Connecter.Model.BusinessObjects;

namespace Connecter.Views
{
	/// <summary>
	/// Interaction logic for AddCustomPropertiesToItemsView.xaml
	/// </summary>
	public partial class AddCustomPropertiesToItemsView : UserControl
	{
		private readonly IEnumerable<IBaseItem> mItems;
		
		public AddCustomPropertiesToItemsView(IEnumerable<IBaseItem> items)
		{
			mItems = items;
			
			// The handler unsubscribes itself, so the view model is initialized once even if the
			// view loads again. The items are ignored when DataContext is not an
			// IInitializableViewModel of items.
			Loaded += OnLoaded;
			InitializeComponent();
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Loaded -= OnLoaded;
			var viewModel = DataContext as IInitializableViewModel<IEnumerable<IBaseItem>>;
			if (viewModel != null)
				viewModel.Initialize(mItems);
		}

		/// <summary>
		/// Focusing or pressing on the search box opens the definitions drop-down
		/// (HasTextBoxFocus, IsMouseLeftButtonDownOnTextBox); each flag is cleared again so the
		/// next focus or press opens it once more. The view model is internal to
		/// Connecter.ViewModels, so the flags are set through its property descriptors, as
		/// BatchRenameAssetsWindow does.
		/// </summary>
		private void OnSearchBoxGotKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
		{
			SetViewModelFlag("HasTextBoxFocus", true);
		}

		private void OnSearchBoxLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
		{
			SetViewModelFlag("HasTextBoxFocus", false);
		}

		private void OnSearchBoxPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
		{
			SetViewModelFlag("IsMouseLeftButtonDownOnTextBox", true);
		}

		private void OnSearchBoxPreviewMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
		{
			SetViewModelFlag("IsMouseLeftButtonDownOnTextBox", false);
		}

		private void SetViewModelFlag(string name, bool value)
		{
			TypeDescriptor.GetProperties(DataContext)[name]?.SetValue(DataContext, value);
		}
	}
}
