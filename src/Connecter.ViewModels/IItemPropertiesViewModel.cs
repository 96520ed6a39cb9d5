/*
 * Contract for a named properties view that shows or clears details of an item selection.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
	internal interface IItemPropertiesViewModel
	{
		string PropertiesCategory { get; }
		bool IsVisible { get; }

		void ShowProperties(IItemsSelection selection);
		void ClearProperties();
	}
}
