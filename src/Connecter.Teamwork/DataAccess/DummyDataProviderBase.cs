/*
 * Gives a do-nothing implementation of the workspace data provider and common entity provider
 * interfaces for any reference entity type. Every write and lifecycle call returns without effect.
 * Lookups return default (null) or an empty sequence, Count returns 0 and Exists returns false, so
 * a derived provider can stand in where there is no data.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
	internal abstract class DummyDataProviderBase<TEntity> : ITeamworkWorkspaceDataProvider, ICommonDataProvider<TEntity>
		where TEntity : class
	{
		/// <summary>
		/// double.MaxValue is above every value in the priorities table, whose highest entry is
		/// 550.
		/// </summary>
		public double SavingChangesOrderingPriority { get { return double.MaxValue; } }

		public TargetResources TargetResources { get { return TargetResources.ItemsTagsRepositories; } }

		public void Initialize( IWorkspaceOperationContext workspaceContext )
		{ }

		public void SavingChanges()
		{ }

		public void SavingChangesFailed()
		{ }

		public void Add( TEntity entity )
		{ }

		public void Attach( TEntity entity )
		{ }

		public void Attach( IEnumerable<TEntity> entities )
		{ }

		public void ChangesSaved()
		{ }

		public TEntity GetByID( long id )
		{
			return default( TEntity );
		}

		public TEntity GetByGuid( Guid guid )
		{
			return default( TEntity );
		}

		public IEnumerable<TEntity> GetByIDs( IEnumerable<long> id )
		{
			return Enumerable.Empty<TEntity>();
		}

		public IEnumerable<TEntity> GetAll()
		{
			return Enumerable.Empty<TEntity>();
		}

		/// <summary>
		/// The predicate is never evaluated, so any expression yields 0.
		/// </summary>
		public int Count( Expression<Func<TEntity, bool>> where )
		{
			return 0;
		}

		public void Delete( TEntity entity )
		{ }

		public void Delete( IEnumerable<TEntity> entities )
		{ }

		public void DisposingContext()
		{ }

		public bool Exists( Expression<Func<TEntity, bool>> where )
		{
			return false;
		}

		public IEnumerable<TEntity> Find( Expression<Func<TEntity, bool>> where )
		{
			return Enumerable.Empty<TEntity>();
		}

		public TEntity FirstOrDefault( Expression<Func<TEntity, bool>> where )
		{
			return default( TEntity );
		}
	}
}
