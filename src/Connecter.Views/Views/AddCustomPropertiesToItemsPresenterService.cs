/*
 * Shows the add-custom-properties dialog for a set of items. ShowAsync hands window creation and
 * the modal ShowDialog call to the dispatcher through the base class's SendWorkAsync, and returns
 * that task to the caller.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.ViewModels;
using Connecter.UI;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Views
{
	/// <summary>
	/// With the Shared creation policy, the MEF container hands the same instance of this service
	/// to every importer.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IAddCustomPropertiesToItemsPresenterService))]
	internal class AddCustomPropertiesToItemsPresenterService : DispatcherObjectBase<IAddCustomPropertiesToItemsPresenterService>, IAddCustomPropertiesToItemsPresenterService
	{
		[ImportingConstructor]
		public AddCustomPropertiesToItemsPresenterService(IDispatcherService dispatcher)
			: base(dispatcher)
		{
		}
		
		public Task ShowAsync(IEnumerable<IBaseItem> items)
		{
			return SendWorkAsync(() => // Blocking Method → Needs Thread
			{
				var view = new AddCustomPropertiesToItemsView(items);
				var window = new CommonWindow(view);
				window.ShowDialog();
			}, DispatcherPriority.Normal);
		}
	}
}
