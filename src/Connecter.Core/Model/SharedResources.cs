/*
 * Thread-safe registry that holds at most one object per type, keyed by the generic type argument.
 * Objects are either created on first request through Activator.CreateInstance or added by
 * callers. Each entry records whether the registry disposes it on removal or on Dispose, and every
 * member synchronizes on one private lock.
 */
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    public sealed class SharedResources : IDisposable
    {
        private sealed class SharedResource
        {
            public readonly object Object;
            public readonly bool DisposeObject;

            public SharedResource(object obj, bool disposeObject)
            {
                Object = obj;
                DisposeObject = disposeObject;
            }
        }

        private readonly object mLock = new object();
        private readonly Dictionary<Type, SharedResource> mResources = new Dictionary<Type, SharedResource>();
        private bool mIsDisposed = false;

        /// <summary>
        /// Keyed by typeof(T), not the object's runtime type. constructorParameters and
        /// disposeObject count only on the first call for T; later calls return the existing object
        /// and ignore them.
        /// </summary>
        public T GetOrCreateResourceObject<T>(bool disposeObject, params object[] constructorParameters) where T : class
        {
            lock (mLock)
            {
                SharedResource resource = null;
                Type type = typeof(T);
                if (!mResources.TryGetValue(type, out resource))
                {
                    object resourceObject = Activator.CreateInstance(type, constructorParameters);
                    resource = new SharedResource(resourceObject, disposeObject);
                    mResources.Add(type, resource);
                }
                return resource.Object as T;
            }
        }

        public T GetResourceObject<T>() where T : class
        {
            lock (mLock)
            {
                Type type = typeof(T);
                SharedResource resource = null;
                if (mResources.TryGetValue(type, out resource))
                    return resource.Object as T;
                // Returns null when nothing is registered for T.
                return default(T);
            }
        }

        public void AddResourceObject<T>(T obj, bool disposeObject) where T : class
        {
            lock (mLock)
            {
                Type type = typeof(T);
                // An existing entry wins: the new obj is ignored and is not disposed.
                if (mResources.ContainsKey(type))
                    return;
                mResources.Add(type, new SharedResource(obj, disposeObject));
            }
        }

        public void RemoveResourceObject<T>() where T : class
        {
            lock (mLock)
            {
                Type type = typeof(T);
                SharedResource resource = null;
                if (mResources.TryGetValue(type, out resource))
                {
                    var obj = resource.Object;
                    // The object is disposed only if it was registered with disposeObject true and
                    // implements IDisposable; the entry is removed either way.
                    if (resource.DisposeObject && obj is IDisposable)
                        (obj as IDisposable).Dispose();
                    mResources.Remove(type);
                }
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                if (mIsDisposed)
                    return;
                mIsDisposed = true;
                // Objects registered with disposeObject false are left to their owners. The
                // dictionary is cleared afterwards either way, and a second Dispose returns early.
                var disposableResources = mResources.Values.Where(r => r.DisposeObject).Select(r => r.Object).OfType<IDisposable>();
                foreach (var disposable in disposableResources)
                    disposable.Dispose();
                mResources.Clear();
                GC.SuppressFinalize(this);
            }
        }
    }
}
