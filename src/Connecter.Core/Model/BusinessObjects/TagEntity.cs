using Connecter;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public class TagEntity : WorkspaceEntityBase
    {
        readonly FixupCollection<TagEntity> mChildren;
        readonly FixupCollection<ItemEntity> mTaggedItems;
        TagEntity mParent;

        #region Properties
        /// <summary>
        /// ID in DB
        /// </summary>
        public long ID { get; private set; }
        /// <summary>
        /// GUID for syncing with server
        /// </summary>
        public string Guid { get; private set; }
        /// <summary>
        /// Name of the tag
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Property to determine if this is the top category for the tag category set
        /// </summary>
        public bool IsRoot { get { return Parent == null; } }
        /// <summary>
        /// Returns the amount of children tag-categories has
        /// </summary>
        public int ChildrenCount { get { return mChildren.Count; } }
        /// <summary>
        /// Gets the tags children tag-categories
        /// </summary>
        public IList<TagEntity> Children { get { return mChildren; } }
        /// <summary>
        /// Gets a collection of ItemEntities that are tagged with this tag-category
        /// </summary>
        public IList<ItemEntity> TaggedItems { get { return mTaggedItems; } }
        /// <summary>
        /// Gets the TagEntity where this one is attached as a children.
        /// Setting this value will trigger revision of childreen in parent entity.
        /// </summary>
        public TagEntity Parent
        {
            get { return mParent; }
            // The reference check stops FixupParent and FixupChildren from calling each other
            // forever. Each side returns once the other side already agrees.
            private set
            {
                if (!object.ReferenceEquals(mParent, value))
                {
                    var oldParent = mParent;
                    mParent = value;
                    // Runs after mParent is assigned, so FixupParent sees the new Parent and gets
                    // the old one as an argument.
                    FixupParent(oldParent);
                }
            }
        }
        /// <summary>
        /// Double value to sort Tag entity with reference to sibblings 
        /// </summary>
        public double OrderingPriority { get; set; }

        #endregion
        #region Constructors

        TagEntity()
        {
            // Both collections hook their fixup handlers here. Any change to Children or
            // TaggedItems then keeps the opposite side of the relation in step.
            mChildren = new FixupCollection<TagEntity>();
            mChildren.CollectionChanged += FixupChildren;
            mTaggedItems = new FixupCollection<ItemEntity>();
            mTaggedItems.CollectionChanged += FixupTaggedItems;
        }

        public TagEntity( string name, TagEntity parent, double orderingPriority )
            : this( GuidGenerator.NewStringGuid( false ), name, parent, orderingPriority )
        {
        }

        public TagEntity( string guid, string name, TagEntity parent, double orderingPriority )
            : this()
        {
            Guid = guid;
            Name = name;
            // Assigning Parent here also adds this tag to the parent's Children.
            Parent = parent;
            OrderingPriority = orderingPriority;
            // A null parent is recorded as an empty string for the parent Guid.
            AddEvent( new CategoryAddedWorkspaceEvent( guid, parent == null ? string.Empty : parent.Guid, Name ) );
        }

        #endregion
        #region Methods

        public void ChangeName( string newName )
        {
            // Renaming to the same value (ordinal comparison) records no event.
            if ( string.Equals( Name, newName ) )
                return;
            Name = newName;
            AddEvent( new CategoryChangedWorkspaceEvent( Guid, "Name", Name ) );
        }

        /// <summary>
        /// A non-null parent is set by adding to its Children, and FixupChildren then assigns
        /// Parent. A move event is recorded even if the parent did not change.
        /// </summary>
        public void ChangeParent( TagEntity newParent )
        {
            if ( newParent == null )
            {
                Parent = null;
            }
            else
            {
                // If this tag is already among newParent's children, it may be added a second
                // time; only the fixup code checks Contains.
                newParent.Children.Add( this );
            }
            AddEvent( new CategoryMovedWorkspaceEvent( Guid, newParent == null ? string.Empty : newParent.Guid ) );
        }

        public void TagItem( ItemEntity item )
        {
            TaggedItems.Add( item );
            // One event is recorded per call, even if the item was already tagged.
            AddEvent( new ItemsAddedToCategoryWorkspaceEvent( Guid, new[] { item.FullPath }, new[] { new WorkspaceEventItemInfo( item.Guid, item.FullPath ) } ) );
        }

        /// <summary>
        /// items is enumerated three times, so it should be a repeatable, stable sequence. An empty
        /// sequence still records an event with empty arrays.
        /// </summary>
        public void TagItems( IEnumerable<ItemEntity> items )
        {
            foreach ( var i in items )
            {
                TaggedItems.Add( i );
            }
            AddEvent( new ItemsAddedToCategoryWorkspaceEvent( Guid,
                items.Select( i => i.FullPath ).ToArray( ),
                items.Select( i => new WorkspaceEventItemInfo( i.Guid, i.FullPath ) ).ToArray( ) ) );
        }

        public bool UntagItem( ItemEntity item )
        {
            var removed = TaggedItems.Remove( item );
            if ( removed )
                AddEvent( new ItemsRemovedFromCategoryWorkspaceEvent( Guid, new[] { item.FullPath }, new[] { new WorkspaceEventItemInfo( item.Guid, item.FullPath ) } ) );
            return removed;
        }

        /// <summary>
        /// An event is recorded only for items that were actually removed. If nothing was removed,
        /// no event is recorded.
        /// </summary>
        public void UntagItems( IEnumerable<ItemEntity> items )
        {
            var removed = new List<ItemEntity>( );
            foreach ( var i in items )
            {
                if ( TaggedItems.Remove( i ) )
                    removed.Add( i );
            }
            if ( removed.Any( ) )
            {
                AddEvent( new ItemsRemovedFromCategoryWorkspaceEvent( Guid,
                    removed.Select( i => i.FullPath ).ToArray( ),
                    removed.Select( i => new WorkspaceEventItemInfo( i.Guid, i.FullPath ) ).ToArray( ) ) );
            }
        }

        /// <summary>
        /// Children access by index
        /// </summary>
        /// <param name="index">Index in current tag-category children collection</param>
        /// <returns>Returns a tag-category from children</returns>
        public TagEntity GetChild( int index )
        {
            return Children[index];
        }

        /// <summary>
        /// Travels the tag-category tree upwards until it founds a parentless tag-category
        /// </summary>
        /// <returns>Returns a parentless tag-category</returns>
        public TagEntity GetTreeRoot()
        {
            if ( IsRoot )
                return this;
            var parent = Parent;
            // Throws NullReferenceException if the tree contains a parent cycle? No, it loops
            // forever on a cycle; with a proper tree it ends at the top node.
            while ( parent.Parent != null )
                parent = parent.Parent;
            return parent;
        }

        /// <summary>
        /// Creates a copy of the current tag-category, except parent and children properties are empty
        /// </summary>
        /// <returns><see cref="TagEntity"/> Clone of current entity</returns>
        public TagEntity Clone()
        {
            // Keeps the same Guid but records a new CategoryAdded event, like any other
            // construction.
            return new TagEntity( Guid, Name, null, OrderingPriority );
        }

        #endregion
        #region Fixup

        void FixupParent( TagEntity previousValue )
        {
            // Removing this tag from the old parent raises FixupChildren there. Because Parent is
            // already reassigned, that handler leaves it alone.
            if ( previousValue != null && previousValue.mChildren.Contains( this ) )
                previousValue.mChildren.Remove( this );
            if ( Parent != null && !Parent.mChildren.Contains( this ) )
                Parent.mChildren.Add( this );
        }

        void FixupChildren( object sender, NotifyCollectionChangedEventArgs e )
        {
            if ( e.NewItems != null )
            {
                foreach ( TagEntity node in e.NewItems )
                {
                    // Setting Parent triggers FixupParent. That handler removes the node from its
                    // previous parent and sees that it is already contained here.
                    if ( !object.ReferenceEquals( node.Parent, this ) )
                        node.Parent = this;
                }
            }
            if ( e.OldItems != null )
            {
                foreach ( TagEntity node in e.OldItems )
                {
                    // This only clears Parent when it still points here. During a move, Parent
                    // already points at the new parent, so it is left as is.
                    if ( object.ReferenceEquals( node.Parent, this ) )
                        node.Parent = null;
                }
            }
        }

        void FixupTaggedItems( object sender, NotifyCollectionChangedEventArgs e )
        {
            if ( e.NewItems != null )
            {
                foreach ( ItemEntity item in e.NewItems )
                {
                    // The Contains checks keep the two collections from re-adding to each other
                    // and looping through their handlers.
                    if ( !item.Tags.Contains( this ) )
                        item.Tags.Add( this );
                }
            }
            if ( e.OldItems != null )
            {
                foreach ( ItemEntity item in e.OldItems )
                {
                    if ( item.Tags.Contains( this ) )
                        item.Tags.Remove( this );
                }
            }
        }

        #endregion
    }
}
