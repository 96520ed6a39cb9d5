/*
 * A generic base for lightbox sequences. It steps in a circle through an immutable array and
 * reports each new current object through CurrentObjectChanged, carrying the object as the event
 * value. Moves run synchronously inside async methods, take no lock and advance exactly one step.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using sybelio;

namespace Connecter.Components.Lightbox
{
	public abstract class LightboxSequenceBase<TObject> : INavigatableLightboxSequence
	{
		public TObject CurrentObject { get; protected set; }
		protected readonly ImmutableArray<TObject> mObjects;

		public event SingleValueArgsEventHandler<TObject> CurrentObjectChanged;
		
		public LightboxSequenceBase(ImmutableArray<TObject> objects)
			:this(objects, objects.First())
		{

		}

		/// <summary>
		/// Assigning CurrentObject here does not raise CurrentObjectChanged; only moves do.
		/// </summary>
		public LightboxSequenceBase(ImmutableArray<TObject> objects, TObject currentObject)
		{
			this.mObjects = objects;
			this.CurrentObject = currentObject;
		}

		public async Task<bool> MoveToNextObjectAsync()
		{
			return MoveToObjectAsyncCore(index => ++index % mObjects.Length);
		}

		public async Task<bool> MoveToPreviousObjectAsync()
		{
			return MoveToObjectAsyncCore(index => (index + mObjects.Length - 1) % mObjects.Length);
		}

		public async Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
		{
			return false;
		}

		public async Task<bool> MoveToNextObjectOfTheSameTypeAsync()
		{
			return false;
		}

		private bool MoveToObjectAsyncCore(Func<int, int> getNextIndex)
		{
			if (mObjects.Length < 2)
			{
				return false;
			}

			// With 3 objects and the current one at index 2, next gives 3 % 3 = 0 and previous
			// gives (2 + 3 - 1) % 3 = 1.
			var currentIndex = mObjects.IndexOf(CurrentObject);
			var nextIndex = getNextIndex(currentIndex);
			var currentObject = mObjects[nextIndex];
			this.CurrentObject = currentObject;
			RaiseCurrentObjectChanged();			
			return true;
		}

		private void RaiseCurrentObjectChanged()
		{
			if (this.CurrentObjectChanged != null)
			{
				this.CurrentObjectChanged(this, new SingleValueEventArgs<TObject>(this.CurrentObject));
			}
		}
	}
}
