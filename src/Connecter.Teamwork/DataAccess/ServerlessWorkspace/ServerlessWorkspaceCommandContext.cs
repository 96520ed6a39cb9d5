/*
 * Runs a read-write workspace command. Callers get data providers and queue events; SaveChanges
 * then detects changes in every database context, lets providers prepare, hands queued events to
 * the events provider, and saves all contexts inside one TransactionScope. Providers are then told
 * of success or failure, and ChangesSaved is raised after a commit. AsQueryContext exposes the
 * same providers read-only.
 */
using System;
using System.Linq;
using System.Transactions;
using Connecter.DataAccess;
using Connecter.Model;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	class ServerlessWorkspaceCommandContext : WorkspaceOperationContextBase, IWorkspaceCommandContext
	{
		public ServerlessWorkspaceCommandContext(ITeamworkDataAccessFactory factory,
												 TeamworkWorkspaceAccessData accessData,
												 SharedResources sharedResources,
												 AttributesRoute repositoryAttributesRoute)
			: base(factory, DatabaseAccessMode.ReadWrite, accessData, sharedResources, repositoryAttributesRoute)
		{ }


		public ICommonDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
		{
			return GetDataProviderCore<ICommonDataProvider<TEntity>>();
		}

		public void AddEvent(IWorkspaceEvent evnt)
		{
			WorkspaceEventsRegistry.Add(evnt);
		}

		public override OperationType OperationType { get { return OperationType.Command; } }

		public void SaveChanges()
		{
			// Contexts are saved from highest Priority to lowest; the query is lazy, so it is
			// sorted again by each loop below.
			var sortedContexts = DatabaseContexts.OrderByDescending(c => c.Priority);

			try
			{
				foreach (var ctx in sortedContexts)
				{
					ctx.DetectChanges();
				}

				// Providers prepare after change detection and before the transaction, in
				// ascending SavingChangesOrderingPriority.
				OnBeforeChangesSaved();

				AddEventsToWorkspace();

				using (var scope = new TransactionScope())
				{
					foreach (var ctx in sortedContexts)
					{
						ctx.SaveChanges();
					}

					// Without Complete, disposing the scope rolls back every context's save.
					scope.Complete();
				}

				OnChangesSaved();
			}
			catch (Exception)
			{
				// Any failure, from change detection through commit, notifies providers and is
				// then rethrown unchanged.
				OnSavingChangesFailed();
				throw;
			}
		}

		public IWorkspaceQueryContext AsQueryContext()
		{
			return new WorkspaceQueryContextsAdapter(this);
		}

		private void AddEventsToWorkspace()
		{
			var events = WorkspaceEventsRegistry.GetEvents();
			// The registry is emptied before writing, so a later SaveChanges does not add the same
			// events again.
			WorkspaceEventsRegistry.ClearEvents();

			if (events.Any())
			{
				var prov = GetDataProvider<IWorkspaceEventsDataProvider>();
				prov.Add(events);
			}
		}

		private void OnBeforeChangesSaved()
		{
			var providers = DataProviders.Cast<ITeamworkWorkspaceDataProvider>();
			var sorted = providers.OrderBy(p => p.SavingChangesOrderingPriority);
			foreach (var provider in sorted)
			{
				provider.SavingChanges();
			}
		}

		public event EventHandler ChangesSaved;

		private void OnChangesSaved()
		{
			// Errors are logged, not thrown, because the commit already succeeded; one throwing
			// provider ends the loop, so later providers are skipped.
			try
			{
				for (int i = 0; i < DataProviders.Count; ++i)
				{
					var p = (ITeamworkWorkspaceDataProvider)DataProviders[i];
					p.ChangesSaved();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while calling provider.OnChangesSaved()");
			}


			try
			{
				// Copying the delegate first avoids a null call if the last handler is removed
				// between check and call.
				var evnt = ChangesSaved;
				if (evnt != null)
				{
					evnt(this, EventArgs.Empty);
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while raising ChangesSaved event");
			}
		}

		void OnSavingChangesFailed()
		{
			// Errors here are only logged, so SaveChanges rethrows the original save exception.
			try
			{
				for (int i = 0; i < DataProviders.Count; ++i)
				{
					var p = (ITeamworkWorkspaceDataProvider)DataProviders[i];
					p.SavingChangesFailed();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while handling OnSavingChangesFailed");
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Events queued but never saved are dropped on dispose.
			WorkspaceEventsRegistry.ClearEvents();
		}


		/// <summary>
		/// Wraps entity providers in ReadOnlyDataProviderProxy; the empty Dispose leaves the
		/// command context open.
		/// </summary>
		class WorkspaceQueryContextsAdapter : IWorkspaceQueryContext
		{
			private readonly ServerlessWorkspaceCommandContext mWorkspaceCommandContext;

			public WorkspaceQueryContextsAdapter(ServerlessWorkspaceCommandContext context)
			{
				mWorkspaceCommandContext = context;
			}

			public IReadOnlyDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
			{
				var prov = mWorkspaceCommandContext.GetDataProviderCore<ICommonDataProvider<TEntity>>();
				return new ReadOnlyDataProviderProxy<TEntity>(prov);
			}

			public TReadOnlyDataProvider GetDataProvider<TReadOnlyDataProvider>() where TReadOnlyDataProvider : class, IReadOnlyDataProvider
			{
				return mWorkspaceCommandContext.GetDataProvider<TReadOnlyDataProvider>();
			}

			public void Dispose()
			{ }
		}
	}
}
