/*
 * Keeps an ordered, duplicate-free list of supply results under a title and reports each change
 * through ItemsChanged. The list is immutable and replaced on every change, so Items, mementos and
 * event arguments hold snapshots that later changes leave untouched.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model
{
  public class ItemsStack : IItemsSupplyElement
  {
    private ImmutableList<ItemSupplyResult> mItems;

    public Guid Guid { get; private set; }

    public string Title { get; private set; }

    public event ItemsStackChangedEventHandler ItemsChanged;

    public IReadOnlyList<ItemSupplyResult> Items { get { return this.mItems; } }

    public Connecter.DataSet AdditionalData { get; private set; }

    ItemsSupplyElementType IItemsSupplyElement.Type { get { return ItemsSupplyElementType.Stack; } }

    IEnumerable<ItemSupplyResult> IItemsSupplyElement.Items { get { return this.Items; } }

    public ItemsStackType StackType { get; private set; }

    private ItemsStack(string title, ItemsStackType stackType, ImmutableList<ItemSupplyResult> items)
    {
      this.Title = title;
      // Every stack gets its own Guid, so the memento's StackGuid tells stacks apart.
      this.Guid = System.Guid.NewGuid();
      this.AdditionalData = new Connecter.DataSet();
      this.StackType = stackType;
      this.mItems = items;
    }

    public ItemsStack(string title, ItemsStackType stackType)
      : this(title, stackType, ImmutableList<ItemSupplyResult>.Empty)
    { }

    public ItemsStack(string title, ItemsStackType stackType, ItemSupplyResult supplyResult)
      : this(title, stackType, ImmutableList.Create<ItemSupplyResult>(supplyResult))
    { }

    /// <summary>
    /// The title comes from the item's file name without extension: a result whose file is
    /// chair.max gives a stack titled chair.
    /// </summary>
    public ItemsStack(ItemsStackType stackType, ItemSupplyResult supplyResult)
      : this(supplyResult.Result.FileName.NameWithoutExtension, stackType, supplyResult)
    { }

    /// <summary>
    /// Compares ordinally and ignores case, so "Chair" and "CHAIR" count as the same title.
    /// </summary>
    public bool HasTitle(string stackTitle)
    {
      return string.Equals(this.Title, stackTitle, StringComparison.OrdinalIgnoreCase);
    }

    public void AddItem(ItemSupplyResult item)
    {
      // Adding an item that is already present changes nothing and raises no event.
      if (this.mItems.Contains(item)) return;
      this.mItems = mItems.Add(item);
      this.RaiseItemsChanged(ItemsStackChangeAction.ItemsAdded, new ItemSupplyResult[] { item });
    }

    public bool RemoveItem(ItemSupplyResult item)
    {
      if (this.mItems.Contains(item))
      {
        // Remove drops only the first equal entry; because adding keeps entries unique, this
        // removes the item entirely.
        this.mItems = this.mItems.Remove(item);
        this.RaiseItemsChanged(ItemsStackChangeAction.ItemsRemoved, new ItemSupplyResult[] { item });
        return true;
      }
      return false;
    }

    /// <summary>
    /// On an empty stack the call defers to AddItem, which leaves the title unchanged even when
    /// updateTitleFromItem is true. Otherwise the item goes to index 0 and, by default, the title
    /// follows its file name.
    /// </summary>
    public void InsertAsFirstItem(ItemSupplyResult item, bool updateTitleFromItem = true)
    {
      if (mItems.Count == 0)
      {
        this.AddItem(item);
        return;
      }

      if (this.mItems.Contains(item)) return;
      this.mItems = this.mItems.Insert(0, item);
      if (updateTitleFromItem)
      {
        this.Title = item.Result.FileName.NameWithoutExtension;
      }
      this.RaiseItemsChanged(ItemsStackChangeAction.ItemsAdded, new ItemSupplyResult[] { item });
    }

    public void ClearItems()
    {
      if (this.mItems.Count == 0) return;
      // The old list is kept so the event can report exactly which items were removed.
      var removedItems = this.mItems;
      this.mItems = this.mItems.Clear();
      this.RaiseItemsChanged(ItemsStackChangeAction.ItemsRemoved, removedItems);
    }

    public ItemsStackMemento GetMemento()
    {
      return new ItemsStackMemento(this.Guid, this.mItems);
    }

    /// <summary>
    /// Copying the delegate to a local means a handler that unsubscribes between the null check and
    /// the call cannot cause a null invocation.
    /// </summary>
    private void RaiseItemsChanged(ItemsStackChangeAction action, IEnumerable<ItemSupplyResult> items)
    {
      var handler = this.ItemsChanged;
      if (handler != null)
      {
        handler(this, new ItemsStackChangedEventArgs(action, items));
      }
    }

    public override string ToString()
    {
      return string.Format("ItemsStack Tile: {0}, ItemsCount: {1}", this.Title, this.Items.Count);
    }
  }

  public class ItemsStackMemento
  {
    public System.Guid StackGuid { get; private set; }
    public IReadOnlyList<ItemSupplyResult> Items { get; private set; }

    /// <summary>
    /// Stores the immutable list itself, so Items stays fixed even as the stack goes on changing.
    /// </summary>
    public ItemsStackMemento(System.Guid stackGuid, ImmutableList<ItemSupplyResult> items)
    {
      this.StackGuid = stackGuid;
      this.Items = items;
    }
  }

  public class ItemsStackChangedEventArgs : System.EventArgs
  {
    public ItemsStackChangeAction Action { get; private set; }
    public IEnumerable<ItemSupplyResult> Items { get; private set; }

    public ItemsStackChangedEventArgs(ItemsStackChangeAction action, IEnumerable<ItemSupplyResult> items)
    {
      this.Action = action;
      this.Items = items;
    }
  }
}
