/*
 * Keeps one current item within a fixed array and moves it backwards or forwards in a circle,
 * optionally only to items whose type ID matches the current one. Every move goes through one core
 * routine, which takes an async lock so that overlapping moves run one after another. It then
 * steps the index and stops at the first item the predicate accepts. Each assignment of the
 * current item raises CurrentObjectChanged, including the one in the constructor.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;

namespace Connecter.Components.Lightbox
{
	public class ItemsLightboxSequence : ILightboxSequence, INavigatableLightboxSequence, IDisposable
	{
		private readonly IItemTypeSystem mItemsTypeSystem;
		private readonly ImmutableArray<IBaseItem> mItems;
		private IBaseItem mCurrentItem;
		private readonly AsyncLock mLock = new AsyncLock();

		public IBaseItem CurrentItem
		{
			get { return this.mCurrentItem; }
			private set 
			{
				this.mCurrentItem = value;
				this.RaiseCurrentObjectChanged();
			}
		}

		public bool HasChangedSelection { get; private set; }

		public IContainsPreviews CurrentObject
		{
			get { return this.CurrentItem; }
		}

		public event EventHandler CurrentObjectChanged;
		
		/// <summary>
		/// Starts on the first item; First throws InvalidOperationException when the array is
		/// empty.
		/// </summary>
		public ItemsLightboxSequence(ImmutableArray<IBaseItem> items, IItemTypeSystem typeSystem)
			: this(items, items.First(), typeSystem)
		{

		}

		public ItemsLightboxSequence(ImmutableArray<IBaseItem> items, IBaseItem currentItem, IItemTypeSystem typeSystem)
		{
			this.mItems = items;
			this.mItemsTypeSystem = typeSystem;
			this.CurrentItem = currentItem;
		}

		public Task<bool> MoveToPreviousObjectAsync()
		{
			// Adding Length before subtracting keeps the index non-negative. With 5 items, index 0
			// gives (0 + 5 - 1) % 5 = 4, which is the last item.
			return MoveToObjectAsyncCore(index => (index + mItems.Length - 1) % mItems.Length, targetItem => true);
		}

		public Task<bool> MoveToNextObjectAsync()
		{
			return MoveToObjectAsyncCore(index => ++index % mItems.Length, targetItem => true);
		}

		public Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
		{
			// The type ID is read before the lock is taken, and it stays fixed for the whole
			// search.
			var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(this.CurrentItem);
			return MoveToObjectAsyncCore(index => (index + mItems.Length - 1) % mItems.Length, nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem));
		}

		public Task<bool> MoveToNextObjectOfTheSameTypeAsync()
		{
			var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(this.CurrentItem);
			return MoveToObjectAsyncCore(index => ++index % mItems.Length, nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem));
		}


		private async Task<bool> MoveToObjectAsyncCore(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate)
		{
			if (this.mItems.Length < 2)
			{
				return false;
			}

			using (await mLock.AcquireLockAsync())
			{
				var currentIndex = this.mItems.IndexOf(this.CurrentItem);
				var nextIndex = currentIndex;
				// If no other item matches, the loop ends back at the starting index. With the
				// same-type predicates, that item matches its own captured type when it is
				// unchanged, so it is assigned again and true is returned.
				do
				{
					nextIndex = getNextIndex(nextIndex);
					var nextItem = this.mItems[nextIndex];
					if (predicate(nextItem))
					{
						this.CurrentItem = nextItem;
						// This flag is set on every successful move and is never cleared in this
						// class.
						this.HasChangedSelection = true;
						return true;
					}
				}
				//until we get back where we started, from, in either direction
				while (nextIndex != currentIndex);
			}
			return false;
		}

		private void RaiseCurrentObjectChanged()
		{
			if (this.CurrentObjectChanged != null)
			{
				this.CurrentObjectChanged(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{

		}
	}
}
