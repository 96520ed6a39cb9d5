/*
 * Presents the values of an enum, or of an ICustomEnumValue's type, as a list of checkable items
 * for radio buttons, all sharing one generated group name, and keeps the checked item and Value in
 * step. The first non-null Value builds the list from its type. Later values only check the item
 * whose description matches. Checking an item calls back into the control, which writes Value.
 * Value changes run inside mValueCascadeGuard.Guard and item-driven writes inside its ActivateFor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using sybelio.Collections;
using sybelio.ComponentModel;
namespace Connecter.Controls
{

  internal class EnumRadioButtonsControl : Control
  {

    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(IEnumerable), typeof(EnumRadioButtonsControl));

    public IEnumerable Items
    {
      get { return (IEnumerable)GetValue(ItemsProperty); }
      set { SetValue(ItemsProperty, value); }
    }

    /// <summary>
    /// Binds two-way by default, so a plain binding in XAML both shows and updates the source
    /// value.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(EnumRadioButtonsControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public object Value
    {
      get { return GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var control = (EnumRadioButtonsControl)d;
      control.OnValueChanged(e.OldValue, e.NewValue);
    }

    private void OnValueChanged(object oldValue, object newValue)
    {
      mValueCascadeGuard.Guard(() =>
      {
        if (newValue != null)
        {
          // The list is built once, from the type of the first non-null value. Later values are
          // only looked up in that list, and null values are ignored entirely.
          if (mItems.Count == 0)
          {
            InitializeItems(newValue);
          }
          else
          {
            SyncCurrentItem(newValue);
          }
        }
      });
    }

    private readonly EventCascadeGuard mValueCascadeGuard = new EventCascadeGuard();

    public EnumRadioButtonsControl()
    {
      mItems = new ObservableCollectionEx<EnumItem>();
      // Items is set to the internal collection so the template can bind to it. Adding items later
      // shows up through the collection's own change notifications.
      Items = mItems;
    }

    private void InitializeItems(object currentValue)
    {
      // One fresh group name per control keeps its radio buttons separate from any other
      // instance's.
      var groupName = GuidGenerator.NewStringGuid(false);
      if (currentValue is ICustomEnumValue)
      {
        foreach (ICustomEnumValue value in ((ICustomEnumValue)currentValue).EnumType.Values)
        {
          mItems.Add(new EnumItem(this, value, value.DisplayName, groupName));
        }
      }
      else if (currentValue.GetType().IsEnum)
      {
        foreach (var value in Enum.GetValues(currentValue.GetType()))
        {
          var enumDescription = ((Enum)value).Description();
          // Enum members without a description get no item. A Value equal to such a member then
          // matches nothing, and no item becomes checked.
          if (enumDescription.IsNotNullOrEmpty())
          {
            mItems.Add(new EnumItem(this, ((Enum)value), enumDescription, groupName));
          }
        }
      }
      SyncCurrentItem(currentValue);
    }

    private void SyncCurrentItem(object currentValue)
    {
      string currentName = null;
      if (currentValue is ICustomEnumValue)
      {
        currentName = ((ICustomEnumValue)currentValue).DisplayName;
      }
      else
      {
        currentName = ((Enum)currentValue).Description();
      }
      // Matching is by description text, so if two values share a description, the first item in
      // enum order wins.
      var currentItem = mItems.FirstOrDefault(v => v.Description == currentName);
      if (currentItem != null)
      {
        currentItem.IsChecked = true;
      }
    }

    private void IsSelectedChanged(EnumItem item)
    {
      mValueCascadeGuard.ActivateFor(() =>
      {
        // Unchecking an item leaves Value unchanged. Only the newly checked item writes Value.
        if (item.IsChecked)
        {
          this.Value = item.Value;
        }
      }, null);
    }

    private class EnumItem : NotifyingPropertyChangeObject
    {

      private readonly EnumRadioButtonsControl mControl;
      private bool mIsChecked;

      public string GroupName { get; private set; }

      public object Value { get; private set; }

      public string Description { get; private set; }

      public bool IsChecked
      {
        get { return mIsChecked; }
        set
        {
          // Returning early on an unchanged state keeps a repeated set from notifying or writing
          // Value again.
          if (mIsChecked == value)
          {
            return;
          }
          mIsChecked = value;
          OnPropertyChanged("IsChecked");
          mControl.IsSelectedChanged(this);
        }
      }

      public EnumItem(EnumRadioButtonsControl control, object value, string description, string groupName)
      {
        mControl = control;
        Value = value;
        Description = description;
        this.GroupName = groupName;
      }

      public override string ToString()
      {
        return Description;
      }

    }
    private readonly ObservableCollectionEx<EnumItem> mItems;

  }
}
