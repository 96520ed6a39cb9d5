using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Views
{
	/// <summary>
	/// Shows the rating picker on the application dispatcher, owned by the main window, and hands
	/// the choice back to the awaiting caller.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemsRatingSelectorDialog))]
	internal class ItemsRatingSelectorDialogPresenterService : IItemsRatingSelectorDialog
	{
		private readonly IDispatcherService mDispatcher;

		[ImportingConstructor]
		public ItemsRatingSelectorDialogPresenterService(IDispatcherService dispatcher)
		{
			mDispatcher = dispatcher;
		}

		public Task<ItemRatingSelectionResult> SelectRatingAsync()
		{
			return mDispatcher.SendWorkAsync(() =>
			{
				var dialog = new ItemsRatingSelectorDialog
				{
					Owner = EvleVolication.CurrentDCApp.MainWindow,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};

				try
				{
					// Closing the window or Cancel gives false; OK without a selection picks nothing.
					if (dialog.ShowDialog() == true && dialog.SelectedRating.HasValue)
					{
						return ItemRatingSelectionResult.WithRating(dialog.SelectedRating.Value);
					}
					return ItemRatingSelectionResult.NoSelectedRating;
				}
				finally
				{
					dialog.Close();
				}
			});
		}
	}
}
