/*
 * Presents the allowed values of a shared custom property as view models in a ListCollectionView
 * whose current item mirrors the property instance's value. A pick reaches the item custom
 * properties manager through CurrentChanged in UpdateOnChange mode, or through UpdateValueCore in
 * Deferred mode. ValueChanged on the instance moves the current item back to match. ValueAdded and
 * ValueRemoved on the definition, and ValueChanged on each value, keep the list in step on the
 * control's dispatcher. Both directions run inside mUpdateValueGuard, and OnDispose detaches the
 * handlers the constructor attached.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
  internal class DynamicAttributeSharedCustomProperty : DynamicAttribute
  {
    private readonly IItemCustomPropertiesManager mItemCustomPropertiesManager;
    private readonly ISharedCustomPropertyDefinition mSharedCustomPropertyDefinition;
    private readonly ObservableCollectionEx<SharedPropertyValueViewModel> mItems;
    public ICollectionView Items
    {
      get { return mItemsCollectionView; }
    }
    private readonly System.Windows.Data.ListCollectionView mItemsCollectionView;

    public string Name
    {
      get { return mSharedCustomPropertyDefinition.Name; }
    }

    public DynamicAttributeSharedCustomProperty(AttributesCreationArgs args)
      : base(args)
    {
      mItemCustomPropertiesManager = args.ItemCustomPropertiesManager;
      // The cast throws InvalidCastException if the instance's definition does not implement
      // ISharedCustomPropertyDefinition.
      mSharedCustomPropertyDefinition = (ISharedCustomPropertyDefinition)CustomPropertyInstance.Definition;
      mItems = new ObservableCollectionEx<SharedPropertyValueViewModel>(mSharedCustomPropertyDefinition.Values.Select(i => new SharedPropertyValueViewModel(this, i)));
      mItemsCollectionView = new System.Windows.Data.ListCollectionView(mItems);
      // Values are matched with == on interface references, which is reference equality rather
      // than IsValueEqualTo. If nothing matches, MoveCurrentTo(null) leaves the view with no
      // current item.
      mItemsCollectionView.MoveCurrentTo(mItems.FirstOrDefault(i => i.Value == CustomPropertyInstance.Value));

      // The handler is attached only after the initial MoveCurrentTo, so setting up the view does
      // not write the value back.
      if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
      {
        mItemsCollectionView.CurrentChanged += OnItemsCollectionViewCurrentChangedEventHandler;
      }

      CustomPropertyInstance.ValueChanged += OnPropertyInstanceValueChangedEventHandler;
      mSharedCustomPropertyDefinition.ValueAdded += OnSharedCustomPropertyDefinitionValueAddedEventHandler;
      mSharedCustomPropertyDefinition.ValueRemoved += OnSharedCustomPropertyDefinitionValueRemovedEventHandler;
    }

    protected override void UpdateValueCore()
    {
      // UpdateOnChange has already written each pick through CurrentChanged, so writing here only
      // in Deferred mode avoids a second write.
      if (UpdateMode != DynamicAttributesControlUpdateMode.Deferred)
      {
        return;
      }

      UpdatePropertyValueFromSelectedItems();
    }

    private void UpdatePropertyValueFromSelectedItems()
    {
      mUpdateValueGuard.GuardAndActivate(() =>
      {
        var currentViewModel = mItemsCollectionView.CurrentItem as SharedPropertyValueViewModel;

        // With no current item, or when the instance already holds that value, nothing is written,
        // so re-selecting the current value issues no call.
        if (currentViewModel == null ||
          CustomPropertyInstance.IsValueEqualTo(currentViewModel.Value))
        {
          return;
        }

        // Nothing here waits on this call's result.
        mItemCustomPropertiesManager.SetCustomPropertyValueAsync(CustomPropertyInstance, currentViewModel.Value);
      });
    }

    private void SyncValueWithProperty()
    {
      mUpdateValueGuard.GuardAndActivate(() =>
      {
        // The collection view belongs to the UI thread, so the move runs through the control's
        // dispatcher; Invoke blocks the caller until it finishes.
        Control.Dispatcher.Invoke(() =>
        {
          var currentVM = mItems.FirstOrDefault(i => i.Value == CustomPropertyInstance.Value);

          // If the instance's value is not in the list, the previous current item stays selected.
          if (currentVM != null)
          {
            mItemsCollectionView.MoveCurrentTo(currentVM);
          }
        });
      });
    }

    /// <summary>
    /// Rebuilds every view model from the definition's current values, then reselects the one
    /// matching the instance's value.
    /// </summary>
    private void RefreshValues()
    {
      mUpdateValueGuard.ActivateFor(() =>
      {
        ClearValues();

        foreach (var definition in mSharedCustomPropertyDefinition.Values.Select(i => new SharedPropertyValueViewModel(this, i)))
        {
          mItems.Add(definition);
        }

        mItemsCollectionView.MoveCurrentTo(mItems.FirstOrDefault(i => i.Value == CustomPropertyInstance.Value));
      });
    }

    private void ClearValues()
    {
      mUpdateValueGuard.ActivateFor(() =>
      {
        foreach (var val in mItems)
        {
          // Dispose detaches each view model from its value's ValueChanged; clearing without it
          // would leave the old view models handling events.
          val.Dispose();
        }

        mItems.Clear();
      });
    }

    private void OnItemsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
    {
      UpdatePropertyValueFromSelectedItems();
    }

    private void OnPropertyInstanceValueChangedEventHandler(object sender, EventArgs e)
    {
      SyncValueWithProperty();
    }

    private void OnSharedCustomPropertyDefinitionValueAddedEventHandler(object sender, sybelio.SingleValueEventArgs<ISharedCustomPropertyValue> e)
    {
      Control.Dispatcher.Invoke(() =>
      {
        // New values are appended to the end of mItems.
        mItems.Add(new SharedPropertyValueViewModel(this, e.Value));
      });
    }

    private void OnSharedCustomPropertyDefinitionValueRemovedEventHandler(object sender, sybelio.SingleValueEventArgs<ISharedCustomPropertyValue> e)
    {
      Control.Dispatcher.Invoke(() =>
      {
        // A removed value that has no view model in the list is ignored.
        var vm = mItems.FirstOrDefault(i => i.Value == e.Value);

        if (vm != null)
        {
          vm.Dispose();
          mItems.Remove(vm);
        }
      });
    }

    protected override void OnDispose()
    {
      base.OnDispose();
      mUpdateValueGuard.ActivateFor(() =>
      {
        // This mirrors the constructor's condition, so only the CurrentChanged handler that was
        // actually attached is removed.
        if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
        {
          mItemsCollectionView.CurrentChanged -= OnItemsCollectionViewCurrentChangedEventHandler;
        }

        CustomPropertyInstance.ValueChanged -= OnPropertyInstanceValueChangedEventHandler;
        mSharedCustomPropertyDefinition.ValueAdded -= OnSharedCustomPropertyDefinitionValueAddedEventHandler;
        mSharedCustomPropertyDefinition.ValueRemoved -= OnSharedCustomPropertyDefinitionValueRemovedEventHandler;

        ClearValues();
      });
    }

    /// <summary>
    /// Wraps one shared value for display. Name and ToString show the value's own text, and any
    /// change to the value makes the parent rebuild its whole list.
    /// </summary>
    private class SharedPropertyValueViewModel : BaseViewModel
    {
      private readonly DynamicAttributeSharedCustomProperty mParent;
      internal readonly ISharedCustomPropertyValue Value;

      public string Name
      {
        get { return Value.ToString(); }
      }

      public SharedPropertyValueViewModel(DynamicAttributeSharedCustomProperty parent, ISharedCustomPropertyValue value)
      {
        mParent = parent;
        Value = value;
        Value.ValueChanged += OnSharedValueValueChangedEventHandler;
      }

      private void OnSharedValueValueChangedEventHandler(object sender, EventArgs e)
      {
        // Rebuilding the whole list also re-runs the selection match against the instance's value.
        mParent.Control.Dispatcher.Invoke(() =>
          {
            mParent.RefreshValues();
          });
      }

      public override string ToString()
      {
        return Name;
      }

      protected override void OnDispose()
      {
        base.OnDispose();
        Value.ValueChanged -= OnSharedValueValueChangedEventHandler;
      }
    }
  }
}
