/*
 * Opens a modal image comparison window for an item, pairing it with another image from the
 * current selection. CompareImages picks the partner through GetBaseItemToCompare, builds a window
 * owned by the application's main window, reports it through the base class's OnToolOpened and
 * then blocks on ShowDialog until the user closes it. One shared instance is exported under both
 * service interfaces, so both contracts resolve to the same object.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Components.ImageComparer
{
	#region Class: ImageComparerPresenterService

	[Export(typeof(IImageComparerPresenterService))]
	[Export(typeof(IPreviewToolPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ImageComparerPresenterService : PreviewToolPresenterServiceBase<IImageComparerPresenterService>, IImageComparerPresenterService
	{
		#region Private Properties

		private readonly IItemTypeSystem mItemTypeSystem;

		#endregion Private Properties

		#region Constructor / Destructor

		[ImportingConstructor]
		public ImageComparerPresenterService(IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem)
			: base(dispatcher)
		{
			mItemTypeSystem = itemTypeSystem;
		}

		#endregion Constructor / Destructor

		#region Public Methods

		public bool CanCompareImage(IBaseItem item)
		{
			return mItemTypeSystem.IsImage(item);
		}

		public void CompareImages(IBaseItem item, IEnumerable<ItemSupplyResult> selectedItems)
		{
			IBaseItem baseItemToCompare = GetBaseItemToCompare(selectedItems, item);

			ImageComparerWindow window = CreateWindow(item, baseItemToCompare);
			OnToolOpened(window);

			window.ShowDialog();
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Returns the first selected result that is not the very same object as item and is an
		/// image; with selections [item, a.pdf, b.png] it yields b.png. Identity, not equality, is
		/// tested, so an equal but distinct copy of item can be chosen. When nothing qualifies the
		/// result is null.
		/// </summary>
		private IBaseItem GetBaseItemToCompare(IEnumerable<ItemSupplyResult> selectedItems, IBaseItem item)
		{
			IBaseItem baseItemToCompare = null;

			foreach (ItemSupplyResult supplier in selectedItems) {
				if (ReferenceEquals(supplier.Result, item) == false && mItemTypeSystem.IsImage(supplier.Result)) {
					baseItemToCompare = supplier.Result;
					break;
				}
			}

			return baseItemToCompare;
		}

		private ImageComparerWindow CreateWindow(IBaseItem firstItem, IBaseItem secondItem)
		{
			ImageComparerWindow window = new ImageComparerWindow();
			window.Owner = Application.Current.MainWindow;
			window.InitDimensions();
			window.InitViewModel(firstItem, secondItem);

			return window;
		}

		#endregion Private Methods
	}

	#endregion Class: ImageComparerPresenterService
}
