/*
 * A generic data provider for one entity type over an Entity Framework context. Initialize must
 * run first, because it binds the workspace operation context and the database context that every
 * other member reads through. Outside read-only mode, the two hash sets record pending adds and
 * deletes. Reads merge database rows with pending adds and drop pending deletes, so callers see
 * their own unsaved changes. The save lifecycle calls (SavingChanges, then ChangesSaved or
 * SavingChangesFailed, and DisposingContext) run the overridable hooks, and all but SavingChanges
 * reset both sets.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.DataAccess
{
    internal abstract class CommonDataProviderBase<TEntity> : ITeamworkWorkspaceDataProvider, ICommonDataProvider<TEntity>
        where TEntity : class
    {
        private bool mAreContextsInitialized;
        /// <summary>
        /// Holds entities passed to Add since the last ChangesSaved, SavingChangesFailed or
        /// DisposingContext. Membership uses the entity's Equals and GetHashCode.
        /// </summary>
        private readonly HashSet<TEntity> mAddedEntities = new HashSet<TEntity>();
        /// <summary>
        /// Holds entities passed to Delete in the same window. Reads use it to hide rows that are
        /// still in the database but will be removed on save.
        /// </summary>
        private readonly HashSet<TEntity> mDeletedEntities = new HashSet<TEntity>();
        protected readonly TargetResources mTargetResources;

        protected CommonDataProviderBase(TargetResources targetResources)
        {
            mTargetResources = targetResources;
        }

        protected IEnumerable<TEntity> AddedEntities
        {
            get { return mAddedEntities; }
        }

        protected IEnumerable<TEntity> DeletedEntities
        {
            get { return mDeletedEntities; }
        }

        /// <summary>
        /// This is null until Initialize runs. TeamworkAccessData, SharedResources and
        /// IsInReadOnlyMode dereference it, so they throw if used before Initialize.
        /// </summary>
        protected IWorkspaceOperationContext WorkspaceOperationContext { get; private set; }

        protected ObjectContext ObjectContext
        {
            get { return ((IObjectContextAdapter)DatabaseContext).ObjectContext; }
        }


        protected ObjectStateManager StateManager
        {
            get { return ObjectContext.ObjectStateManager; }
        }

        protected DatabaseContextBase DatabaseContext { get; private set; }

        protected TeamworkWorkspaceAccessData TeamworkAccessData
        {
            get { return WorkspaceOperationContext.AccessData; }
        }

        protected Connecter.Model.SharedResources SharedResources
        {
            get { return WorkspaceOperationContext.SharedResources; }
        }

        protected bool IsInReadOnlyMode
        {
            get { return WorkspaceOperationContext.DatabaseAccessMode == DatabaseAccessMode.Read; }
        }

        /// <summary>
        /// The set is cached on first access and is not reset if Initialize later binds a different
        /// DatabaseContext.
        /// </summary>
        protected IDbSet<TEntity> EntitySet
        {
            get
            {
                if (mEntitySet == null)
                {
                    mEntitySet = DatabaseContext.Set<TEntity>();
                }
                return mEntitySet;
            }
        }

        private IDbSet<TEntity> mEntitySet;

        /// <summary>
        /// All public reads go through this property, so an override that filters or includes here
        /// changes GetAll, Find, FirstOrDefault, Count and Exists alike.
        /// </summary>
        protected virtual IQueryable<TEntity> QueryableSet
        {
            get { return EntitySet; }
        }

        public abstract double SavingChangesOrderingPriority { get; }

        public TargetResources TargetResources
        {
            get { return mTargetResources; }
        }

        public virtual bool HandlesResourceAccess
        {
            get { return false; }
        }


        /// <summary>
        /// The context is stored before the database context is resolved, and OnInitialized runs
        /// last, so overrides can use both.
        /// </summary>
        public void Initialize(IWorkspaceOperationContext workspaceContext)
        {
            WorkspaceOperationContext = workspaceContext;
            DatabaseContext = workspaceContext.GetDatabaseContext(mTargetResources);

            mAreContextsInitialized = true;
            OnInitialized();
        }

        public IEnumerable<TEntity> GetAll()
        {
            return GetAllCore(QueryableSet);
        }

        /// <summary>
        /// Goes through Find, so pending adds and deletes are applied to the ID lookup as well.
        /// </summary>
        public IEnumerable<TEntity> FindItemsByIDs(IEnumerable<long> ids)
        {
            return this.Find(ExpressionUtils.GetWhereInIDsExpression<TEntity>(ids));
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where)
        {
            return FindCore(QueryableSet, where);
        }

        public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where)
        {
            return FirstOrDefaultCore(QueryableSet, where);
        }

        /// <summary>
        /// Counts in memory over the merged result of Find, which includes pending adds, rather
        /// than issuing a SQL count.
        /// </summary>
        public int Count(Expression<Func<TEntity, bool>> where)
        {
            return Find(where).Count();
        }

        public bool Exists(Expression<Func<TEntity, bool>> where)
        {
            return FirstOrDefault(where) != null;
        }

        public void Attach(TEntity entity)
        {
            AttachCore(entity);
        }

        public void Attach(IEnumerable<TEntity> entities)
        {
            foreach (TEntity e in entities)
            {
                AttachCore(e);
            }
        }

        /// <summary>
        /// Attaching first lets Remove work on a detached entity. Dropping the entity from the
        /// added set means an add followed by a delete leaves it out of later reads.
        /// </summary>
        public void Delete(TEntity entity)
        {
            Attach(entity);

            OnDeletingEntities(new[] { entity });

            DeleteCore(entity);

            mAddedEntities.Remove(entity);
            mDeletedEntities.Add(entity);
        }

        /// <summary>
        /// The sequence is enumerated three times (attach, hook and loop), so a lazily evaluated
        /// sequence is evaluated again for each pass.
        /// </summary>
        public void Delete(IEnumerable<TEntity> entities)
        {
            Attach(entities);

            OnDeletingEntities(entities);

            foreach (var e in entities)
            {
                DeleteCore(e);

                mAddedEntities.Remove(e);
                mDeletedEntities.Add(e);
            }
        }

        public void Add(TEntity entity)
        {
            OnAddingEntity(entity);

            AddCore(entity);

            mAddedEntities.Add(entity);
        }

        public void SavingChanges()
        {
            OnSavingChanges();
        }

        /// <summary>
        /// Exceptions from the hook or the ID reset are logged and swallowed. The pending sets are
        /// cleared either way, so the next batch starts empty.
        /// </summary>
        public void ChangesSaved()
        {
            try
            {
                OnChangesSaved();

                foreach (var e in DeletedEntities)
                {
                    // clear deleted entities' IDs
                    e.GetType().GetProperty("ID").SetValue(e, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling OnChangesSaved");
            }

            mAddedEntities.Clear();
            mDeletedEntities.Clear();
        }

        public void SavingChangesFailed()
        {
            try
            {
                OnSavingChangesFailed();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling OnSavingChangesFailed");
            }

            mAddedEntities.Clear();
            mDeletedEntities.Clear();
        }

        public void DisposingContext()
        {
            try
            {
                OnDisposingContext();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling OnDisposingContext");
            }

            mAddedEntities.Clear();
            mDeletedEntities.Clear();
        }

        /// <summary>
        /// A pending-deleted entity is rejected before the predicate runs.
        /// </summary>
        protected bool IsValid(TEntity e, Func<TEntity, bool> predicate)
        {
            if (DeletedEntities.Contains(e))
            {
                return false;
            }

            return predicate(e);
        }

        /// <summary>
        /// Takes a snapshot of tracked Modified entries of this entity type whose modified property
        /// names include the given name.
        /// </summary>
        protected IEnumerable<ObjectStateEntry> GetModifiedEntities(string propertyName)
        {
            return StateManager.GetObjectStateEntries(EntityState.Modified).Where(e => (e.Entity is TEntity) && e.GetModifiedProperties().Contains(propertyName)).ToArray();
        }

        protected IEnumerable<ObjectStateEntry> GetModifiedEntities(IEnumerable<string> propertyNames)
        {
            return StateManager.GetObjectStateEntries(EntityState.Modified).Where(e => (e.Entity is TEntity) && e.GetModifiedProperties().Any(p => propertyNames.Contains(p))).ToArray();
        }

        protected void AddWorkspaceEvent(IWorkspaceEvent workspaceEvent)
        {
            WorkspaceEventsRegistry.Add(workspaceEvent);
        }

        protected void AddWorkspaceEvents(IEnumerable<IWorkspaceEvent> workspaceEvents)
        {
            foreach (var e in workspaceEvents)
            {
                AddWorkspaceEvent(e);
            }
        }

        /// <summary>
        /// Example: the database has A and B, C was added and B was deleted, so the result is A and
        /// C. In read-only mode only database rows come back.
        /// </summary>
        protected virtual IEnumerable<TEntity> GetAllCore(IQueryable<TEntity> queryableSet)
        {
            if (IsInReadOnlyMode)
            {
                return queryableSet.ToList();
            }

            // AsEnumerable moves the rest of the query to LINQ to Objects,
            // after the database rows are loaded.
            return queryableSet.AsEnumerable().Concat(AddedEntities).Where(e => !DeletedEntities.Contains(e)).ToList();
        }

        /// <summary>
        /// The filter runs in SQL first. The compiled predicate then drops pending-deleted rows and
        /// selects matching pending adds in memory. Database matches come before pending adds.
        /// </summary>
        protected virtual IEnumerable<TEntity> FindCore(IQueryable<TEntity> queryableSet, Expression<Func<TEntity, bool>> where)
        {
            if (IsInReadOnlyMode)
            {
                return queryableSet.Where(where).ToArray();
            }

            var predicate = where.Compile();

            return queryableSet.Where(where).ToArray().Where(e => IsValid(e, predicate)).Concat(mAddedEntities.Where(predicate)).ToArray();
        }

        /// <summary>
        /// If the database has no match, only pending adds are searched. If its first match is
        /// usable, it is returned even when a pending add also matches.
        /// </summary>
        protected virtual TEntity FirstOrDefaultCore(IQueryable<TEntity> queryableSet, Expression<Func<TEntity, bool>> where)
        {
            // The first database row is checked: if it is pending deletion, the remaining rows and
            // pending adds are searched.
            var result = queryableSet.FirstOrDefault(where);

            if (IsInReadOnlyMode)
            {
                return result;
            }

            var predicate = where.Compile();

            if (result == null)
            {
                return AddedEntities.FirstOrDefault(predicate);
            }
            else if (result != null && IsValid(result, predicate))
            {
                return result;
            }

            return queryableSet.Where(where).AsEnumerable().Where(e => IsValid(e, predicate)).Concat(AddedEntities.Where(predicate)).FirstOrDefault();
        }

        /// <summary>
        /// Only untracked or Detached entities are attached, and only then does OnAttachingEntity
        /// run. Entities already tracked in any other state are left as they are.
        /// </summary>
        protected virtual void AttachCore(TEntity entity)
        {
            ObjectStateEntry entry = null;
            if (!this.StateManager.TryGetObjectStateEntry(entity, out entry) || (entry.State == EntityState.Detached))
            {
                OnAttachingEntity(entity);
                EntitySet.Attach(entity);
            }
        }

        protected virtual void DeleteCore(TEntity entity)
        {
            EntitySet.Remove(entity);
        }

        protected virtual void AddCore(TEntity entity)
        {
            EntitySet.Add(entity);
        }

        /// <summary>
        /// Every hook below does nothing by default. Subclasses override only the ones they need.
        /// </summary>
        protected virtual void OnInitialized() { }

        protected virtual void OnSavingChanges() { }

        protected virtual void OnChangesSaved() { }

        protected virtual void OnSavingChangesFailed() { }

        protected virtual void OnDisposingContext() { }

        protected virtual void OnAddingEntity(TEntity entity) { }

        protected virtual void OnAttachingEntity(TEntity entity) { }

        protected virtual void OnDeletingEntities(IEnumerable<TEntity> entities) { }
    }
}
