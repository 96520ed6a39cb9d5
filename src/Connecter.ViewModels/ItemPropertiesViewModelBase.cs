/*
 * Base class for the panels that show properties of the current selection. It tracks one item,
 * subscribes to change events on that item and on its file description, and exposes a shared list
 * of text lines. ShowProperties clears the list and state, unsubscribes from the previous item,
 * takes the last selected item and, if the derived class accepts it, subscribes to it and calls
 * ShowItemProperties. Change events pass through the dispatcher to virtual hooks that derived
 * classes override.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Linq;

namespace Connecter.ViewModels
{
 internal abstract class ItemPropertiesViewModelBase : BaseViewModel, IItemPropertiesViewModel
 {
  protected readonly IDispatcherService mDispatcherService;
  protected readonly ObservableCollectionEx<string> mProperties;
  private readonly ListCollectionView mPropertiesCollectionView;
  private bool mIsVisible;

  public abstract string PropertiesCategory { get; }

  public abstract string Title { get; }

  protected IBaseItem Item { get; private set; }

  public ICollectionView Properties => mPropertiesCollectionView;

  public bool IsVisible
  {
   get { return mIsVisible; }
   protected set
   {
    if (mIsVisible == value)
    {
     return;
    }

    mIsVisible = value;
    OnPropertyChanged("IsVisible");
   }
  }

  public ItemPropertiesViewModelBase(IDispatcherService dispatcherService)
  {
   mDispatcherService = dispatcherService;
   mProperties = new ObservableCollectionEx<string>();
   mPropertiesCollectionView = new ListCollectionView(mProperties);
  }

  /// <summary>
  /// The old item's handlers are removed before Item is replaced, so its events no longer reach
  /// this panel.
  /// </summary>
  void IItemPropertiesViewModel.ShowProperties(IItemsSelection itemsSelection)
  {
   mProperties.Clear();
   ResetState();

   if (Item != null)
   {
    Item.PropertyChanged -= OnItemPropertyChangedEventHandler;
    Item.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
    Item = null;
   }

   // With several items selected, only the last one is shown; its Result is the item checked and
   // stored.
   var selectedItem = itemsSelection.SelectedItems.LastOrDefault();
   if (selectedItem == null || !CanShowItemProperties(selectedItem.Result))
   {
    // When nothing is selected or the item is rejected, the panel is hidden and Item stays null.
    IsVisible = false;
    return;
   }

   Item = selectedItem.Result;
   Item.PropertyChanged += OnItemPropertyChangedEventHandler;
   Item.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
   IsVisible = true;
   ShowItemProperties();
  }

  void IItemPropertiesViewModel.ClearProperties()
  {
   // Clearing resets state and hides the panel, but keeps Item and its event handlers.
   ResetState();
   IsVisible = false;
  }

  protected abstract void ResetState();

  protected abstract bool CanShowItemProperties(IBaseItem item);

  protected abstract void ShowItemProperties();

  private void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
  {
   // Handlers queue the virtual hook with BeginInvoke, so it runs later through the dispatcher
   // whatever thread raised the event.
   mDispatcherService.BeginInvoke(() => OnItemPropertyChanged(sender, e));
  }

  private void OnFileDescriptionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
  {
   mDispatcherService.BeginInvoke(() => OnFileDescriptionPropertyChanged(sender, e));
  }

  protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
  }

  protected virtual void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
  }
 }
}
