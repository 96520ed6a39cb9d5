/*
 * Implements ICommonDataProvider with empty bodies, leaving only GetByIDs for subclasses to
 * supply.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Connecter.DataAccess
{
    internal abstract class ICommonDataProviderContract<T> : ICommonDataProvider<T> where T : class
    {
        /// <summary>
        /// Every query member returns a fixed value: null for sequences, default(T) for
        /// FirstOrDefault, 0 for Count and false for Exists. The Attach, Delete and Add members do
        /// nothing.
        /// </summary>
        public IEnumerable<T> GetAll() { return null; }
        public IEnumerable<T> Find(Expression<Func<T, bool>> where) { return null; }
        public T              FirstOrDefault(Expression<Func<T, bool>> @where) { return default(T); }
        public Int32          Count(Expression<Func<T, bool>> @where) { return 0; }
        public Boolean        Exists(Expression<Func<T, bool>> @where) { return false; }

        public void Attach(T entity) { }
        public void Attach(IEnumerable<T> entities) { }
        public void Delete(T entity) { }
        public void Delete(IEnumerable<T> entities) { }
        public void Add(T entity) { }

        public abstract IEnumerable<T> GetByIDs(IEnumerable<long> ids);
    }
}
