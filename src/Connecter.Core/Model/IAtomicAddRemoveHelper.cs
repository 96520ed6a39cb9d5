/*
 * Declares a disposable helper for adding and removing T, one object at a time or as a list or
 * enumerable. A List argument binds to the IList overloads.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IAtomicAddRemoveHelper<T>: IDisposable
    {
        void Add(T obj);
        void Add(IList<T> objs);
        void Add(IEnumerable<T> objs);

        void Remove(T obj);
        void Remove(IList<T> objs);
        void Remove(IEnumerable<T> objs);
    }
}
