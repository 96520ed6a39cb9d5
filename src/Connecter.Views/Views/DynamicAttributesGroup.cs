/*
 * Collects the dynamic attributes that belong to one GroupDescription for display. The attributes
 * are held in an observable collection and exposed through a ListCollectionView sorted by the
 * comparer passed at construction. Title, ordering priority and the initial collapse state come
 * from the group description. The two removal helpers and Dispose also dispose the attributes they
 * drop, while plain Remove leaves disposal to the caller. UpdateValues calls UpdateValue on every
 * attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using sybelio.Collections;
using sybelio.ComponentModel;
using Connecter.Model.BusinessObjects;
using System.Windows.Data;

namespace Connecter.Views
{
	internal class DynamicAttributesGroup : NotifyingPropertyChangeObject, IOrderable, IDisposable, IContainTitle
	{
		/// <summary>
		/// The only store of attributes; the view over it reflects additions and removals.
		/// </summary>
		private readonly ObservableCollectionEx<DynamicAttribute> mAttributes;
		private readonly ListCollectionView mAttributesCollectionView;

		internal GroupDescription Group { get; private set; }
		internal bool HasAttributes
		{
			get { return mAttributes.Any(); }
		}
		public string Title
		{
			get { return Group.DisplayName; }
		}

		private bool mShowSeparator = true;
		public bool ShowSeparator
		{
			get { return mShowSeparator; }
			set
			{
				if (mShowSeparator == value) return;
				mShowSeparator = value;
				OnPropertyChanged("ShowSeparator");
			}
		}
		/// <summary>
		/// Bindings get the sorted view, while AttributesInternal yields the collection in
		/// insertion order.
		/// </summary>
		public ICollectionView Attributes
		{
			get { return mAttributesCollectionView; }
		}
		internal IEnumerable<DynamicAttribute> AttributesInternal
		{
			get { return mAttributes; }
		}
		public double OrderingPriority
		{
			get { return Group.OrderingPriority; }
		}

		private bool mIsCollapsable;
		public bool IsCollapsable
		{
			get { return mIsCollapsable; }
			set
			{
				if (mIsCollapsable == value) return;
				mIsCollapsable = value;
				OnPropertyChanged("IsCollapsable");
			}
		}

		private bool mIsCollapsed;
		public bool IsCollapsed
		{
			get { return mIsCollapsed; }
			set
			{
				if (mIsCollapsed == value) return;
				mIsCollapsed = value;
				OnPropertyChanged("IsCollapsed");
			}
		}

		public DynamicAttributesGroup(GroupDescription group, IComparer comparer) : this(group, Enumerable.Empty<DynamicAttribute>(), comparer)
		{
		}

		public DynamicAttributesGroup(GroupDescription group, IEnumerable<DynamicAttribute> attributes, IComparer comparer)
		{
			Group = group;
			mAttributes = new ObservableCollectionEx<DynamicAttribute>(attributes);
			mAttributesCollectionView = new ListCollectionView(mAttributes);
			mAttributesCollectionView.CustomSort = comparer;
			// Undefined means not collapsable and expanded. Any other option makes the group
			// collapsable, and it starts collapsed only for Collapsed.
			if (group.CollapseOptons == GroupCollapseOptions.Undefined)
			{
				mIsCollapsable = false;
				mIsCollapsed = false;
			}
			else
			{
				mIsCollapsable = true;
				mIsCollapsed = (group.CollapseOptons == GroupCollapseOptions.Collapsed);
			}
		}

		public void UpdateValues()
		{
			// Runs in collection order, not in the view's sorted order.
			foreach (DynamicAttribute attribute in mAttributes)
				attribute.UpdateValue();
		}
		internal void Add(DynamicAttribute attribute)
		{
			mAttributes.Add(attribute);
		}
		/// <summary>
		/// Does not dispose the attribute, so the caller keeps ownership of it.
		/// </summary>
		internal void Remove(DynamicAttribute attribute)
		{
			mAttributes.Remove(attribute);
		}
		internal void RemoveParametersWithDescriptors(IEnumerable<ParameterDescriptor> paramDescriptors)
		{
			// Descriptors are matched by reference. ToArray takes a snapshot, because removing
			// from mAttributes while the query is still enumerating it would throw
			// InvalidOperationException.
			DynamicAttribute[] attributesToRemove = mAttributes.Where(a => paramDescriptors.Any(d => ReferenceEquals(d, a.Descriptor))).ToArray();
			foreach (DynamicAttribute attribute in attributesToRemove)
			{
				mAttributes.Remove(attribute);
				attribute.Dispose();
			}
		}
		internal void RemoveAttributeForProperty(ICustomPropertyInstance propertyInstance)
		{
			// Every attribute that holds this same instance is removed and disposed, not just the
			// first one.
			DynamicAttribute[] attributesToRemove = mAttributes.Where(a => ReferenceEquals(a.CustomPropertyInstance, propertyInstance)).ToArray();
			foreach (DynamicAttribute attribute in attributesToRemove)
			{
				mAttributes.Remove(attribute);
				attribute.Dispose();
			}
		}

		public void Dispose()
		{
			// Clear comes after the loop, because clearing inside the foreach would throw. The
			// collection view stays attached to the now-empty collection.
			foreach (DynamicAttribute attribute in mAttributes)
				attribute.Dispose();
			mAttributes.Clear();
			GC.SuppressFinalize(this);
		}
	}
}
