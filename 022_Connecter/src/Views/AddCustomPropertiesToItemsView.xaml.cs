using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
	}
}
