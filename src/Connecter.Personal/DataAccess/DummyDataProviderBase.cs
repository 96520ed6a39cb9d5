/*
 * Gives entity providers a complete data-provider and common-provider implementation that stores
 * nothing. Reads return empty sequences, null, zero or false, and writes and lifecycle
 * notifications do nothing. The only state kept is the workspace context passed to Initialize,
 * exposed as ObjectContext. ObjectContextType still names MainDatabaseContext, although no query
 * reaches that context.
 */
using sybelio.Linq;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess
{
	internal abstract class DummyDataProviderBase<TEntity> : IWorkspaceDataProvider,
		ICommonDataProvider<TEntity> where TEntity : class
	{
		#region IDataProvider implementation

		public Type ObjectContextType
		{
			get
			{
				return typeof(MainDatabaseContext);
			}
		}

		/// <summary>
		/// Null until Initialize runs, and not read anywhere in this class.
		/// </summary>
		public IWorkspaceDatabaseContext ObjectContext
		{ get; private set; }

		public void Initialize(IWorkspaceDatabaseContext context)
		{
			ObjectContext = context;
		}

		/// <summary>
		/// The lifecycle notifications are no-ops because there are no pending changes to track or
		/// clear.
		/// </summary>
		public void OperationEnded()
		{}

		public void OperationStarted()
		{}

		public void SavingChanges()
		{}

		public void SavingChangesFailed()
		{}

		public void ChangesSaved()
		{}

		#endregion

		#region IReadOnlyDataProvider<TEntity> implementation

		public IEnumerable<TEntity> GetAll()
		{
			return Enumerable.Empty<TEntity>();
		}

		public TEntity GetByID(long ID)
		{
			// TEntity is constrained to a class, so default(TEntity) is null and callers must
			// check for it.
			return default(TEntity);
		}
		
		public TEntity GetByGuid(Guid guid)
		{
			return default(TEntity);
		}

		public IEnumerable<TEntity> GetByIDs(IEnumerable<long> id)
		{
			return Enumerable.Empty<TEntity>();
		}

		public void Add(TEntity entity)
		{}

		public void Attach(TEntity entity)
		{}

		public void Attach(IEnumerable<TEntity> entities)
		{}

		/// <summary>
		/// The predicate is neither compiled nor run, so Count is 0 and Exists is false whatever
		/// the expression says.
		/// </summary>
		public int Count(Expression<Func<TEntity, bool>> where)
		{
			return 0;
		}

		public void Delete(TEntity entity)
		{}

		public void Delete(IEnumerable<TEntity> entities)
		{}

		public bool Exists(Expression<Func<TEntity, bool>> where)
		{
			return false;
		}

		public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where)
		{
			return Enumerable.Empty<TEntity>();
		}

		public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where)
		{
			return default(TEntity);
		}

		#endregion		
	}
}
