/*
 * Keeps a ListBox's selection and a bound SelectedItems list in step in both directions, and
 * mirrors selection onto ISelectable items when the change starts in the ListBox. Each direction
 * sets a flag while it writes to the other side, so the change event caused by that write is
 * ignored instead of echoing back. Rebinding SelectedItems only moves the CollectionChanged
 * subscription; items already in the new list are not pushed into the ListBox.
 */
using System;
using System.Collections;
using Connecter.Views;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using sybelio.Collections;

namespace Connecter.Interactivity
{
    public class ListBoxMultiSelectBehavior : BehaviorBase<ListBox>
    {
        public static readonly DependencyProperty SelectedItemsProperty = 
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(ListBoxMultiSelectBehavior), new PropertyMetadata(null, OnSelectedItemsChanged));

        public IList SelectedItems
        {
            get
            {
                return (IList)GetValue(SelectedItemsProperty);
            }
            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (ListBoxMultiSelectBehavior)d;
            @this.OnSelectedItemsChanged((IList)e.OldValue, (IList)e.NewValue);
        }


        /// <summary>
        /// Only lists implementing INotifyCollectionChanged are watched; a plain IList still
        /// receives ListBox changes, but its own edits are not reflected back.
        /// </summary>
        protected virtual void OnSelectedItemsChanged(IList oldValue, IList newValue)
        {
            var incc = oldValue  as INotifyCollectionChanged;
            if(incc != null)
            {
                incc.CollectionChanged -= OnSelectedItemsSourceCollectionChangedEventHandler;
            }

            incc = newValue as INotifyCollectionChanged;
            if (incc != null)
            {
                incc.CollectionChanged += OnSelectedItemsSourceCollectionChangedEventHandler;
            }
        }

        public static readonly DependencyProperty IsDeselectAllEnabledProperty =
            DependencyProperty.Register("IsDeselectAllEnabled", typeof(bool), typeof(ListBoxMultiSelectBehavior));

        public bool IsDeselectAllEnabled
        {
            get
            {
                return (bool)GetValue(IsDeselectAllEnabledProperty);
            }
            set
            {
                SetValue(IsDeselectAllEnabledProperty, value);
            }
        }

        #region Overrides

        protected override void Initialize()
        {
            base.Initialize();
            AssociatedObject.SelectionChanged += OnListBoxSelectionChangedEventHandler;
        }

        protected override void Uninitialize()
        {
            base.Uninitialize();
            AssociatedObject.SelectionChanged -= OnListBoxSelectionChangedEventHandler;
        }

        protected void SetIsSelectedIfSelectable(object item, bool isSelected)
        {
            var selectable = item as ISelectable;
            if (selectable != null)
            {
                selectable.IsSelected = isSelected;
            }
        }

        #endregion

        #region Private event handlers

        /// <summary>
        /// While true, edits this behavior makes to the bound list are not replayed into the
        /// ListBox; the second flag does the same for ListBox changes caused by replaying
        /// bound-list edits.
        /// </summary>
        private bool mIgnoreSelectedItemsSourceCollectionChanges;
        private bool mIgnoreListBoxSelectionChanges;

        private void OnListBoxSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            if (mIgnoreListBoxSelectionChanges)
            {
                return;
            }

            // The flag is held only around the call, so once it returns, edits to the bound list
            // from elsewhere flow into the ListBox again.
            mIgnoreSelectedItemsSourceCollectionChanges = true;
            OnListBoxSelectionChanged(e.AddedItems, e.RemovedItems);
            mIgnoreSelectedItemsSourceCollectionChanges = false;
        }

        protected virtual void OnListBoxSelectionChanged(IList addedItems, IList removedItems)
        {
            // SelectedItems must be set before the selection changes, since both paths below write
            // to it.
            var selectedItemsList = SelectedItems;

            // One added and one removed item is a single-selection switch, written as an in-place
            // replace. If the removed item is not in the bound list, the added item is appended
            // instead.
            if (addedItems.Count == 1 && removedItems.Count == 1)
            {
                foreach(var item in addedItems)
                {
                    SetIsSelectedIfSelectable(item, true);
                }

                foreach (var item in removedItems)
                {
                    SetIsSelectedIfSelectable(item, false);
                }

                var removedItemIndex = selectedItemsList.IndexOf(removedItems[0]);
                if (removedItemIndex >= 0)
                {
                    selectedItemsList[removedItemIndex] = addedItems[0];
                }
                else
                {
                    selectedItemsList.Add(addedItems[0]);
                }

                return;
            }

            // Multi-item changes, such as selecting five items at once with none removed, append
            // or remove each item one by one.
            foreach(var item in addedItems)
            {
                selectedItemsList.Add(item);
                SetIsSelectedIfSelectable(item, true);
            }

            foreach (var item in removedItems)
            {
                selectedItemsList.Remove(item);
                SetIsSelectedIfSelectable(item, false);
            }
        }

        private void OnSelectedItemsSourceCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (mIgnoreSelectedItemsSourceCollectionChanges)
            {
                return;
            }

            mIgnoreListBoxSelectionChanges = true;
            OnSelectedItemsSourceCollectionChanged(e);
            mIgnoreListBoxSelectionChanges = false;
        }

        protected virtual void OnSelectedItemsSourceCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Because mIgnoreListBoxSelectionChanges is set, the SelectionChanged these edits
            // cause is skipped, so ISelectable.IsSelected is not updated in this direction.
            var selectedItems = AssociatedObject.SelectedItems;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.GetAddedItems())
                {
                    selectedItems.Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.GetRemovedItems())
                {
                    selectedItems.Remove(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first old and new item are used, and the new one takes the old one's
                // slot. Example: the bound list [A, B] replacing B with C finds B's index in the
                // ListBox selection and puts C there.
                var removedItem = e.GetRemovedItems()[0];
                var newItem = e.GetAddedItems()[0];

                var replacedItemIndex = selectedItems.IndexOf(removedItem);
                selectedItems[replacedItemIndex] = newItem;
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset with no new items, as clearing the bound list produces, clears the
                // ListBox selection; a Reset carrying items throws. Move actions match no branch
                // and change nothing.
                if (e.NewItems == null || e.NewItems.Count == 0)
                {
                    selectedItems.Clear();
                }
                else
                {
                    throw new NotSupportedException("NotifyCollectionChangedAction.Reset is not supported");
                }
            }
        }

        #endregion Private event handlers
    }
}
