/*
 * Empty base view model with only a parameterless constructor.
 */
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	public class RepositoriesContextMenuCommandViewModelBase : BaseViewModel
	{
		public RepositoriesContextMenuCommandViewModelBase()
		{

		}
	}
}
