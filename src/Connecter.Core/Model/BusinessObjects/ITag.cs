/*
 * Declares a node in a tag tree. It links to its parent, the tree root and its children, lists the
 * items tagged with it, and holds display settings such as icon, colour and ordering priority.
 */
using sybelio;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    public interface ITag : INotifyPropertyChanging, INotifyPropertyChanged, IEquatable<ITag>
    {
        long ID { get; }
        bool IsRoot { get; }

        Guid Guid { get; }

        TagPath Path { get; }
        string Name { get; }
        ITag Parent { get; }
        ITag TreeRoot { get; }
        IEnumerable<ITag> Children { get; }
        int ChildrenCount { get; }

        IEnumerable<IBaseItem> TaggedItems { get; }
        int ItemsCount { get; }
        int ItemsCountInHierarchy { get; }


        double OrderingPriority { get; }
        TagIcon Icon { get; }
        TagColor Color { get; }
        TagDisplayData DisplayData { get; }
        ShowFilesInSubtagsData ShowFilesInSubtags { get; }

        /// <summary>
        /// Both events use NotifyCollectionChangedEventHandler, so handlers read the standard
        /// action and changed-item lists. GetTaggedItems returns an indexable list, whereas
        /// TaggedItems can only be enumerated.
        /// </summary>
        event NotifyCollectionChangedEventHandler ItemsChanged;
        event NotifyCollectionChangedEventHandler ChildrenChanged;

        IReadOnlyList<IBaseItem> GetTaggedItems();
        ITag GetChild(int index);
    }
}
