/*
 * Gives a do-nothing implementation of ITag. Every property returns a fixed default: zero, false,
 * null or the default Guid. AddChildTag ignores its argument, GetChild and GetTaggedItems return
 * null, and Equals returns false. The four events are declared, but nothing in the class raises
 * them. Being abstract, it can only be used through a subclass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    abstract class ITagContract : ITag
    {
        //EVENTS

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler ItemsChanged;
        public event NotifyCollectionChangedEventHandler ChildrenChanged;

        //PROPERTIES

        public long ID
        {
            get { return 0; }
        }

        public Guid Guid
        {
            // new Guid() is the same value as Guid.Empty, which ITagExtensions.GetParentGuid also
            // returns for a tag with no parent.
            get { return new Guid(); }
        }

        public bool IsRoot
        {
            get { return false; }
        }

        public string Name
        {
            get { return null; }
        }

        public TagPath Path
        {
            get { return null; }
        }

        public double OrderingPriority
        {
            get { return 0; }
        }

        public int ItemsCount
        {
            get { return 0; }
        }

        public int ItemsCountInHierarchy
        {
            get { return 0; }
        }

        public TagColor Color
        {
            get { return null; }
        }

        public TagIcon Icon
        {
            get { return null; }
        }

        public TagDisplayData DisplayData
        {
            get { return null; }
        }

        public ShowFilesInSubtagsData ShowFilesInSubtags
        {
            get { return null; }
        }

        public ITag Parent
        {
            get { return null; }
        }

        public ITag TreeRoot
        {
            get { return null; }
        }

        public IEnumerable<ITag> Children
        {
            // Children returns null, so ITagExtensions helpers that enumerate Children, such as
            // GetChildByName, throw ArgumentNullException from LINQ on an instance of this class.
            get { return null; }
        }

        public int ChildrenCount
        {
            get { return 0; }
        }

        public IEnumerable<IBaseItem> TaggedItems
        {
            get { return null; }
        }

        //METHODS

        public void AddChildTag(ITag tag)
        {

        }

        public ITag GetChild(int index)
        {
            return null;
        }

        public IReadOnlyList<IBaseItem> GetTaggedItems()
        {
            return null;
        }

        public bool Equals(ITag other)
        {
            // Returns false even when other is this same instance.
            return false;
        }
    }
}
