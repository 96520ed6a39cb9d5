/*
 * Wraps a data provider and exposes only its Find, FirstOrDefault, Count and Exists queries; each
 * method passes the filter expression straight to the wrapped provider and returns its result
 * unchanged, adding no caching or checks.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Connecter.DataAccess {
    public class ReadOnlyDataProviderProxy<TEntity> : IReadOnlyDataProvider<TEntity> where TEntity : class {
        readonly IDataProvider<TEntity> mProvider;

        public ReadOnlyDataProviderProxy(IDataProvider<TEntity> provider) {
            this.mProvider = provider;
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where) {
            return this.mProvider.Find(where);
        }

        public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where) {
            return this.mProvider.FirstOrDefault(where);
        }

        public int Count(Expression<Func<TEntity, bool>> where) {
            return this.mProvider.Count(where);
        }

        public bool Exists(Expression<Func<TEntity, bool>> where) {
            return this.mProvider.Exists(where);
        }
    }
}
