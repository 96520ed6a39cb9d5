using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
	/// <summary>
	/// Represents a disposable object holder that disposes held 
	/// objects in order when disposed. Every object added using 
	/// the add methode is kept in memory and disposed as well.
	/// </summary>
	public class ObjectHolder : IDisposable
	{
		private readonly ObjectHolderDisposeSequenceMode mMode;
		private readonly List<IDisposable> mObjects = new List<IDisposable>();

		public ObjectHolder(ObjectHolderDisposeSequenceMode mode)
		{
			mMode = mode;
		}

		public T Add<T>() where T : IDisposable
		{
			var obj = Activator.CreateInstance<T>();
			Add(obj);

			return obj;
		}

		public T Add<T>(params object[] parameters) where T : IDisposable
		{
			var obj = (T)Activator.CreateInstance(typeof(T), parameters);
			Add(obj);

			return obj;
		}

		public T Add<T>(Func<T> createObject) where T : IDisposable
		{
			var obj = createObject();
			Add(obj);

			return obj;
		}

		/// <summary>
		/// An object added twice is disposed twice.
		/// </summary>
		public void Add(IDisposable obj)
		{
			mObjects.Add(obj);
		}

		public void Add(params IDisposable[] objs)
		{
			mObjects.AddRange(objs);
		}

		public void AddRange(IEnumerable<IDisposable> objs)
		{
			mObjects.AddRange(objs);
		}

		/// <summary>
		/// With dispose set, obj is disposed even if it was never held.
		/// </summary>
		public void Remove(IDisposable obj, bool dispose)
		{
			mObjects.Remove(obj);

			if (dispose)
			{
				obj.Dispose();
			}
		}

		public void RemoveRange(IEnumerable<IDisposable> objs, bool dispose)
		{
			var exceptions = new List<Exception>();

			// Every object is attempted. Failures are collected and rethrown together as one
			// AggregateException.
			foreach (var o in objs)
			{
				mObjects.Remove(o);
				if (dispose)
				{
					try
					{
						o.Dispose();
					}
					catch (Exception ex)
					{
						exceptions.Add(ex);
					}
				}
			}

			if (exceptions.Any())
				throw new AggregateException(exceptions);
		}

		/// <summary>
		/// Drops the references without disposing anything.
		/// </summary>
		public void Clear()
		{
			mObjects.Clear();
		}

		public void Dispose()
		{
			var exceptions = new List<Exception>();

			// Normal disposes the first-added object first. Any other mode disposes the
			// last-added first, so objects built on earlier ones go before them.
			var objects = mMode == ObjectHolderDisposeSequenceMode.Normal ? mObjects : mObjects.Reverse<IDisposable>();

			foreach (var o in objects)
			{
				try
				{
					o.Dispose();
				}
				catch (Exception ex)
				{
					exceptions.Add(ex);
				}
			}

			// The list is cleared even if some disposals threw, so a second Dispose does nothing.
			mObjects.Clear();

			GC.SuppressFinalize(this);

			if (exceptions.Any())
				throw new AggregateException(exceptions);
		}
	}
}
