/*
 * Base class for providers that keep entities in the main database context. It layers an in-memory
 * record of unsaved additions and deletions over the Entity Framework set. Add and Delete update
 * EntitySet and two hash sets, and an entity is never in both sets at once. Reads merge stored
 * results with pending additions and drop pending deletions. Save notifications run the subclass
 * hooks and then empty both sets, whether the save succeeded or failed.
 */
using sybelio;
using sybelio.Linq;
using sybelio.Diagnostics;
using Connecter.DataAccess;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Collections.Generic;

namespace Connecter.Personal.DataAccess
{
	abstract class MainDatabaseDataProviderBase<TEntity> : IWorkspaceDataProvider,
		ICommonDataProvider<TEntity>
		where TEntity : class
	{
		#region Construction

		protected MainDatabaseDataProviderBase()
		{}
		
		#endregion

		#region IDataProvider<TEntity> implementation
		
		protected MainDatabaseContext MainDatabaseContext
		{ get; private set; }
		
		public Type ObjectContextType
		{
			get{return typeof(MainDatabaseContext);}
		}

		public IWorkspaceDatabaseContext ObjectContext
		{
			get{return this.MainDatabaseContext;}
		}
		
		/// <summary>
		/// The cast throws InvalidCastException for any other context type. EntitySet depends on
		/// this method having run first.
		/// </summary>
		public void Initialize(IWorkspaceDatabaseContext context)
		{
			this.MainDatabaseContext = (MainDatabaseContext)context;
		}

		/// <summary>
		/// Attach does nothing, so attached entities are neither tracked nor visible to reads.
		/// </summary>
		public void Attach(TEntity entity)
		{}

		public void Attach(IEnumerable<TEntity> entities)
		{}

		/// <summary>
		/// Add an entity to the data set
		/// </summary>
		/// <param name="entity">Entity to add to the data set.</param>
		public void Add(TEntity entity)
		{
			// HashSet.Add returns false for a duplicate, so adding the same entity twice runs the
			// hooks and EntitySet.Add only once. Re-adding a deleted entity takes it out of the
			// deleted set.
			if (mAddedEntities.Add(entity)) {
				OnAddingEntity(entity);
				
				this.EntitySet.Add(entity);
				
				mDeletedEntities.Remove(entity);
				
				OnEntityAdded(entity);
			}
		}
		
		/// <summary>
		/// Deletes an entity from the data set
		/// </summary>
		/// <param name="entity">Entity to delete</param>
		public void Delete(TEntity entity)
		{
			// A second Delete of the same entity is ignored. Deleting an entity that was only
			// added removes it from the added set and from EntitySet.
			if (mDeletedEntities.Add(entity)) {
				OnDeletingEntity(entity);

				mAddedEntities.Remove(entity);
				this.EntitySet.Remove(entity);
				
				OnEntityDeleted(entity);
			}
		}

		public void Delete(IEnumerable<TEntity> entities)
		{
			foreach (var item in entities)
			{
				Delete(item);
			}
		}
		
		public IEnumerable<TEntity> GetAll()
		{
			// Runs the stored query in full, appends the pending additions and filters out the
			// pending deletions. ToList fixes the result before either set changes.
			IEnumerable<TEntity> storedEntities = QueryableSet;

			return storedEntities.Concat(AddedEntities)
								.Where(e => !DeletedEntities.Contains(e))
								.ToList();
		}

		public IEnumerable<TEntity> FindItemsByIDs(IEnumerable<long> ids)
		{
			return Find(ExpressionUtils.GetWhereInIDsExpression<TEntity>(ids));
		}

		public IEnumerable<TEntity> Find(System.Linq.Expressions.Expression<Func<TEntity, bool>> where)
		{
			// The expression is used twice: translated into a database query, and compiled for the
			// in-memory checks.
			Func<TEntity, bool> predicate = where.Compile();
			
			// ToArray ends the database query before IsValid drops pending deletions. For example,
			// a stored match that is pending deletion is removed, while a matching added entity is
			// appended.
			var retrieved = QueryableSet.Where(where)
				.ToArray()
				.Where(e => IsValid(e, predicate));

			var added = AddedEntities.Where(predicate);
			
			return retrieved.Concat(added)
							.ToList();
		}

		public TEntity FirstOrDefault(System.Linq.Expressions.Expression<Func<TEntity, bool>> where)
		{
			// Asks the database for one match first. If there is none, pending additions are
			// searched. If the stored match is pending deletion, Find supplies the first valid
			// match, with stored entities before added ones.
			TEntity entity = QueryableSet.FirstOrDefault(where);
			Func<TEntity, bool> predicate = where.Compile();
			
			if (entity == null)
				entity = AddedEntities.FirstOrDefault(predicate);
			else if (!IsValid(entity, predicate))
				entity = Find(where).FirstOrDefault();
			
			return entity;
		}

		public int Count(System.Linq.Expressions.Expression<Func<TEntity, bool>> where)
		{
			// Loads every match through Find to count it, so unsaved additions are counted and
			// pending deletions are not.
			return Find(where).Count();
		}

		public bool Exists(System.Linq.Expressions.Expression<Func<TEntity, bool>> where)
		{
			return FirstOrDefault(where) != null;
		}

		public void OperationStarted()
		{
			OnOperationStarted();
		}

		public void SavingChanges()
		{
			OnSavingChanges();
		}

		public void ChangesSaved()
		{
			// A failing hook is logged and swallowed, so both sets are still cleared.
			try {
				OnChangesSaved();
			} catch(Exception e) {
				Log.Error(e, "Error while handling OnChangesSaved");
			}
			
			mDeletedEntities.Clear();
			mAddedEntities.Clear();
		}
		
		public void SavingChangesFailed()
		{
			// On failure the pending changes are discarded just as on success; subclasses learn of
			// the failure only through OnSavingChangesFailed.
			try {
				OnSavingChangesFailed();
			} catch(Exception e) {
				Log.Error(e, "Error while handling OnSavingChangesFailed");
			}

			mDeletedEntities.Clear();
			mAddedEntities.Clear();
		}

		public void OperationEnded()
		{
			OnOperationEnded();
		}

		#endregion

		#region Other members - {Reliant on subclass implementation}

		readonly HashSet<TEntity> mAddedEntities = new HashSet<TEntity>();
		readonly HashSet<TEntity> mDeletedEntities = new HashSet<TEntity>();

		protected HashSet<TEntity> AddedEntities
		{
			get{return mAddedEntities;}
		}
		
		protected HashSet<TEntity> DeletedEntities
		{
			get{return mDeletedEntities;}
		}

		/// <summary>
		/// Fetched on first use and then kept, so it stays tied to the context first passed to
		/// Initialize.
		/// </summary>
		IDbSet<TEntity> mEntitySet;

		/// <summary>
		/// Gets the underlying set
		/// </summary>
		/// <value>The underlying set.</value>
		protected IDbSet<TEntity> EntitySet
		{
			get
			{
				if (mEntitySet == null)
				{
					mEntitySet = MainDatabaseContext.Set<TEntity>();
				}

				return mEntitySet;
			}
		}

		/// <summary>
		/// All reads go through this property, while writes use EntitySet; overriding it narrows or
		/// reshapes only the stored query.
		/// </summary>
		protected virtual IQueryable<TEntity> QueryableSet
		{
			get
			{
				return EntitySet;
			}
		}

		protected bool IsValid(TEntity entity, Func<TEntity, bool> predicate)
		{
			if (mDeletedEntities.Contains(entity))
				return false;
			
			return predicate(entity);
		}

		protected virtual void OnAddingEntity(TEntity entity)
		{ }

		protected virtual void OnEntityAdded(TEntity entity)
		{ }

		protected virtual void OnDeletingEntity(TEntity entity)
		{ }
		
		protected virtual void OnEntityDeleted(TEntity entity)
		{ }
		
		protected virtual void OnOperationStarted()
		{ }
		
		protected virtual void OnSavingChanges()
		{ }
		
		protected virtual void OnChangesSaved()
		{ }
		
		protected virtual void OnSavingChangesFailed()
		{ }
		
		protected virtual void OnOperationEnded()
		{ }
		
		#endregion
	}
}
