namespace Connecter.Model
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Helper class which allows to perform several add/remove operations in a collection without information about intermediate results.
	/// </summary>
	internal class AtomicAddRemoveHelper<T> : IAtomicAddRemoveHelper<T>
	{
		/// <summary>
		/// Every Add and Remove call is buffered here and applied to the affected set once, on
		/// Dispose.
		/// </summary>
		private readonly HashSet<T> mAffectedList;
		private readonly Action<ICollection<T>, ICollection<T>> mOnAffectedCollectionChanged;
		private readonly HashSet<T> mAddedObjects;
		private readonly HashSet<T> mRemovedObjects;

		/// <summary>
		/// Instantiates a new instance of the <see cref="AtomicAddRemoveHelper{T}"/> class.
		/// </summary>
		/// <param name="affectedList">The list that is affected by the Add and Remove calls.</param>
		/// <param name="onAffectedCollectionChanged">This Action is called when this helper is disposed. The original collection and the newly modified version of it are passed.</param>
		public AtomicAddRemoveHelper(HashSet<T> affectedList, Action<ICollection<T>, ICollection<T>> onAffectedCollectionChanged)
		{
			mAffectedList = affectedList;
			mOnAffectedCollectionChanged = onAffectedCollectionChanged;
			mAddedObjects = new HashSet<T>();
			mRemovedObjects = new HashSet<T>();
		}

		#region IAtomicAddRemoveHandler<T> Members

		public void Add(T obj)
		{
			mAddedObjects.Add(obj);
		}

		public void Add(IList<T> objs)
		{
			for (var i = 0; i < objs.Count; i++)
			{
				Add(objs[i]);
			}
		}

		public void Add(IEnumerable<T> objs)
		{
			foreach (var obj in objs)
			{
				Add(obj);
			}
		}

		public void Remove(T obj)
		{
			// A removal is recorded in its own set and cancels an earlier pending addition of the
			// same object, so the last call on an object decides whether it ends up present.
			mAddedObjects.Remove(obj);
			mRemovedObjects.Add(obj);
		}

		public void Remove(IList<T> objs)
		{
			for (var i = 0; i < objs.Count; i++)
			{
				Remove(objs[i]);
			}
		}

		public void Remove(IEnumerable<T> objs)
		{
			foreach (var obj in objs)
			{
				Remove(obj);
			}
		}

		#endregion

		public void Dispose()
		{
			ApplyChanges();
		}

		private void ApplyChanges()
		{
			int addedObjectsCount = mAddedObjects.Count;
			int removedObjectsCount = mRemovedObjects.Count;

			// With nothing recorded, the callback is never invoked.
			if (addedObjectsCount == 0 && removedObjectsCount == 0)
			{
				return;
			}

			// Snapshots are taken before and after the change, because the callback gets both
			// states while the set itself is changed in place.
			var originalObjects = new T[mAffectedList.Count];
			mAffectedList.CopyTo(originalObjects);

			if (removedObjectsCount > 0)
			{
				// Removals are applied before additions, which decides the result for objects
				// passed to both.
				mAffectedList.RemoveRange((IEnumerable<T>) mRemovedObjects);
			}
			if (addedObjectsCount > 0)
			{
				mAffectedList.AddRange((IEnumerable<T>) mAddedObjects);
			}

			var modifiedObjects = new T[mAffectedList.Count];
			mAffectedList.CopyTo(modifiedObjects);
			mOnAffectedCollectionChanged(originalObjects, modifiedObjects);
		}
	}
}
