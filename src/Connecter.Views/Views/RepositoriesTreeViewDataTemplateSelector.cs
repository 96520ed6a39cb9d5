/*
 * Picks the template for a repositories tree node by reading two flags on its node view model.
 */
using System.Windows;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
	public class RepositoriesTreeViewDataTemplateSelector : DataTemplateSelector
	{
		#region RootRepositoryTemplate
		
		public DataTemplate RootRepositoryTemplate { get; set; }
		
		#endregion // RootRepositoryTemplate
		
		#region NonRootRepositoryTemplate
		
		public DataTemplate NonRootRepositoryTemplate { get; set; }
		
		#endregion // NonRootRepositoryTemplate

		#region CloudRepositoryTemplate
		
		public DataTemplate CloudRepositoryTemplate { get; set; }

		#endregion // CloudRepositoryTemplate

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// The item must be an IRepositoriesTreeNodeViewModel, or the cast throws. Cloud is
			// checked first, so a cloud folder that is also the user root gets
			// CloudRepositoryTemplate.
			var viewModel = (IRepositoriesTreeNodeViewModel)item;
			if (viewModel.IsCloudFolder)
				return CloudRepositoryTemplate;
			
			if (viewModel.IsUserRoot)
				return RootRepositoryTemplate;
			
			return NonRootRepositoryTemplate;
		}
	}
}
