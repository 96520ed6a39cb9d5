using System;

namespace Connecter.Collections
{
    /// <summary>
    /// Index-based access so an item can find its neighbours through its owning collection.
    /// </summary>
    public interface INavigatableCollection
    {
        Int32 Count { get; }

        Int32 IndexOf(INavigatableCollectionItem item);

        INavigatableCollectionItem GetByIndex(Int32 index);
    }

    public interface INavigatableCollectionItem
    {
        /// <summary>
        /// Back-reference to the owning collection, used together with IndexOf and GetByIndex to
        /// step between items.
        /// </summary>
        INavigatableCollection Collection { get; }
    }

}
