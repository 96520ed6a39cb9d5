/*
 * A combo box that builds its item list from the first non-null Value it gets: the Values of an
 * ICustomEnumValue's EnumType, or the members of a CLR enum that have a non-empty Description().
 * Items are ValueDescriptionPair objects kept in mItems and shown through a ListCollectionView
 * that the constructor binds to ItemsSource. A new Value moves the view's current item, and moving
 * the current item writes Value back. Both paths go through mValueCascadeGuard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using sybelio.Collections;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq;

namespace Connecter.Controls
{
  public class EnumComboBox : ComboBox
  {
    private class ValueDescriptionPair
    {
      public object Value { get; private set; }

      public string Description { get; private set; }

      public ValueDescriptionPair(object value, string description)
      {
        Value = value;
        Description = description;
      }

      public override string ToString() => Description;
    }

    private readonly ObservableCollectionEx<ValueDescriptionPair> mItems;
    private readonly ListCollectionView mItemsCollectionView;

    /// <summary>
    /// Value binds two-way by default, so a bound source gets the value written when the user picks
    /// another item.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value",
      typeof(object),
      typeof(EnumComboBox),
      new FrameworkPropertyMetadata(
        default(object),
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        OnValueChanged));

    /// <summary> Элементы со значениями. </summary>
    public ICollectionView ItemsInternal => mItemsCollectionView;

    /// <summary> Текущее значение. </summary>
    public object Value
    {
      get { return GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }


    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((EnumComboBox)d).OnValueChanged(e.OldValue, e.NewValue);
    }

    private readonly EventCascadeGuard mValueCascadeGuard = new EventCascadeGuard();

    private void OnValueChanged(object oldValue, object newValue) => mValueCascadeGuard.Guard(() =>
    {
      if (newValue != null)
      {
        // The list is built only once, from the first non-null value. Later values only move the
        // current item, and a null value is ignored.
        if (mItems.Count == 0)
          InitializeItems(newValue);
        else
          SyncCurrentItem(newValue);
      }
    });

    /// <summary> Конструктор. </summary>
    public EnumComboBox()
    {
      mItems = new ObservableCollectionEx<ValueDescriptionPair>();
      mItemsCollectionView = new ListCollectionView(mItems);

      // Binding ItemsSource to this control's own ItemsInternal makes the items come from
      // mItemsCollectionView, so its current item is the one Items.CurrentItem reports.
      var binding = new Binding();
      binding.Source = this;
      binding.Path = new PropertyPath("ItemsInternal");
      BindingOperations.SetBinding(this, ItemsSourceProperty, binding);
    }

    private void InitializeItems(object currentValue)
    {
      if (currentValue is ICustomEnumValue)
      {
        var enumValue = (ICustomEnumValue)currentValue;

        foreach (ICustomEnumValue value in enumValue.EnumType.Values)
          mItems.Add(new ValueDescriptionPair(value, value.DisplayName));
      }
      else if (currentValue.GetType().IsEnum)
      {
        foreach (Enum value in Enum.GetValues(currentValue.GetType()))
        {
          var description = value.Description();

          // Enum members with a null or empty description get no item, so they cannot be picked.
          if (description.IsNotNullOrEmpty())
            mItems.Add(new ValueDescriptionPair(value, description));
        }
      }

      SyncCurrentItem(currentValue);

      // The handler is attached after the first sync, so the initial MoveCurrentTo does not write
      // Value back.
      mItemsCollectionView.CurrentChanged += OnCurrentChangedEventHandler;
    }

    private void SyncCurrentItem(object currentValue)
    {
      string currentName = null;

      // A value that is neither an ICustomEnumValue nor an Enum throws InvalidCastException at
      // this cast.
      if (currentValue is ICustomEnumValue)
        currentName = ((ICustomEnumValue)currentValue).DisplayName;
      else
        currentName = ((Enum)currentValue).Description();

      // Items are matched by text, not by value: if two members share a description, the first one
      // is selected, and a value whose text matches no item finds nothing.
      var currentItem = mItems.FirstOrDefault(v => v.Description == currentName);
      mItemsCollectionView.MoveCurrentTo(currentItem);
    }

    private void OnCurrentChangedEventHandler(object sender, EventArgs e) => mValueCascadeGuard.ActivateFor(() =>
    {
      Value = ((ValueDescriptionPair)Items.CurrentItem).Value;
    }, null);
  }
}
