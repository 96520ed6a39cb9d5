/*
 * Generic base for the WebProducts data providers. It queries an Entity Framework object set and
 * overlays two in-memory sets of entities added or deleted since the last save. Initialize must
 * run first, because it stores the context that ConreteContext and the derived ObjectSet read. Add
 * and Delete record each change both in these sets and in the context. The query methods load
 * store results, drop pending deletes and append matching pending adds. ChangesSaved and
 * SavingChangesFailed both empty the two sets.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Personal.DataAccess.WebProducts
{
    internal abstract class WebProductsDataProviderBase<TEntity> : IWorkspaceDataProvider, ICommonDataProvider<TEntity> where TEntity : class
    {
        /// <summary>
        /// Pending changes, compared with TEntity's default equality; after Add or Delete, an
        /// entity sits in at most one of the two sets.
        /// </summary>
        private readonly HashSet<TEntity> mAddedEntities = new HashSet<TEntity>();
        private readonly HashSet<TEntity> mDeletedEntities = new HashSet<TEntity>();

        protected abstract ObjectSet<TEntity> ObjectSet { get; }

        public Type ObjectContextType
        {
            get
            {
                return typeof(WebProductsDatabaseContext);
            }
        }

        protected WebProductsDatabaseContext ConreteContext
        {
            get
            {
                // A direct cast, so it throws if Initialize received a context of another type;
                // the explicit interface property below uses as and yields null instead.
                return (WebProductsDatabaseContext)ObjectContext;
            }
        }

        protected HashSet<TEntity> AddedEntities
        {
            get
            {
                return mAddedEntities;
            }
        }

        protected HashSet<TEntity> DeletedEntities
        {
            get
            {
                return mDeletedEntities;
            }
        }

        /// <summary>
        /// Derived providers override this to add Include paths; GetAll, Find and FirstOrDefault
        /// all start from it.
        /// </summary>
        protected virtual ObjectQuery<TEntity> GetWholeSet()
        {
            return ObjectSet;
        }

        public ObjectContext ObjectContext { get; private set; }

        IWorkspaceDatabaseContext IWorkspaceDataProvider.ObjectContext
        {
            get
            {
                return ObjectContext as IWorkspaceDatabaseContext;
            }
        }

        public void Initialize(IWorkspaceDatabaseContext context)
        {
            ObjectContext = (ObjectContext)context;
        }

        public IEnumerable<TEntity> GetAll()
        {
            // A store query does not return objects that are only added to the context, so pending
            // adds are appended before pending deletes are filtered out.
            return GetWholeSet().ToArray().Concat(mAddedEntities).Where(e => !mDeletedEntities.Contains(e)).ToList();
        }

        public IEnumerable<TEntity> GetByIDs(IEnumerable<long> ids)
        {
            return Find(ExpressionUtils.GetWhereInIDsExpression<TEntity>(ids));
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where)
        {
            // The expression filters rows in the store; the compiled copy re-checks each row in
            // memory and also filters the pending adds, which the store never sees.
            var predicate = where.Compile();

            return GetWholeSet()
                .Where(where)
                .ToArray()
                .Where(e => IsValid(e, predicate))
                .Concat(mAddedEntities.Where(e => IsValid(e, predicate))).ToList();
        }

        public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where)
        {
            // Store matches pending deletion are skipped; pending additions are tried when no
            // store row is left.
            var predicate = where.Compile();

            TEntity resultEntity = GetWholeSet()
                .Where(where)
                .AsEnumerable()
                .FirstOrDefault(e => IsValid(e, predicate));

            if (resultEntity == null)
            {
                resultEntity = mAddedEntities.FirstOrDefault(e => IsValid(e, predicate));
            }
            else if (!IsValid(resultEntity, predicate))
            {
                return null;
            }
            
            return resultEntity;
        }

        /// <summary>
        /// Counts in memory, so every matching row is loaded first.
        /// </summary>
        public int Count(Expression<Func<TEntity, bool>> where)
        {
            return Find(where).Count();
        }

        public bool Exists(Expression<Func<TEntity, bool>> where)
        {
            return FirstOrDefault(where) != null;
        }

        public virtual void Attach(TEntity entity)
        {
        }

        public virtual void Attach(IEnumerable<TEntity> entities)
        {
        }
        
        public void Delete(TEntity entity)
        {
            // HashSet.Add returns false for a repeat, so deleting the same entity twice runs the
            // hooks and DeleteObject only once.
            if (mDeletedEntities.Add(entity))
            {
                OnDeletingEntity(entity);
                // An entity that is added and then deleted before saving leaves the added set, so
                // queries stop returning it.
                mAddedEntities.Remove(entity);
                ObjectSet.DeleteObject(entity);
                OnEntityDeleted(entity);
            }
        }

        public void Delete(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities)
            {
                Delete(entity);
            }
        }

        protected virtual void OnDeletingEntity(TEntity entity)
        {
        }

        protected virtual void OnEntityDeleted(TEntity entity)
        {
        }

        public void Add(TEntity entity)
        {
            // Same guard as Delete; re-adding a pending delete also removes it from the deleted
            // set, after AddObject.
            if (mAddedEntities.Add(entity))
            {
                OnAddingEntity(entity);
                ObjectSet.AddObject(entity);
                mDeletedEntities.Remove(entity);
                OnEntityAdded(entity);
            }
        }

        protected virtual void OnAddingEntity(TEntity entity)
        {            
        }

        protected virtual void OnEntityAdded(TEntity entity)
        {
            
        }   
        
        public void OperationStarted()
        {
        
        }

        public void SavingChanges()
        {

        }

        public void ChangesSaved()
        {
            // Once the save succeeds the store reflects these changes, so both overlays are
            // dropped.
            mDeletedEntities.Clear();
            mAddedEntities.Clear();
        }

        public void SavingChangesFailed()
        {
            // A failed save drops the overlays as well, so later queries see only what the store
            // returns.
            mDeletedEntities.Clear();
            mAddedEntities.Clear();
        }

        public void OperationEnded()
        {
        }

        protected bool IsValid(TEntity entity, Func<TEntity, bool> predicate)
        {
            // Deletion is checked before the predicate, so a pending delete never matches.
            if (mDeletedEntities.Contains(entity))
            {
                return false;
            }

            return predicate(entity);
        }
    }
}
