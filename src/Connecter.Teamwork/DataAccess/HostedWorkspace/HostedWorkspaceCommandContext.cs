/*
 * Read-write command context for hosted workspaces. SaveChanges detects changes on the single
 * database context and runs the providers' SavingChanges hooks in ascending priority order. It
 * then passes queued workspace events to the events provider, saves, and notifies the providers
 * and ChangesSaved subscribers. If any step throws, the providers get SavingChangesFailed and the
 * exception is rethrown. GetDatabaseContext ignores the requested target, so every provider shares
 * one context. AsQueryContext exposes the same providers through a read-only adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model;
using sybelio.Diagnostics;
using sybelio;


namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{

	internal class HostedWorkspaceCommandContext : WorkspaceOperationContextBase, IWorkspaceCommandContext
	{
		public override OperationType OperationType { get { return OperationType.Command; } }


		public HostedWorkspaceCommandContext(ITeamworkDataAccessFactory factory, TeamworkWorkspaceAccessData accessData, SharedResources sharedResources, AttributesRoute repositoryAttributesRoute)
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


		public void SaveChanges()
		{
			// When no provider has asked for a database context, nothing is saved and queued
			// events stay in the registry.
			if (!DatabaseContexts.Any())
				return;

			// GetDatabaseContext stores every context under one key, so this dictionary holds at
			// most one entry.
			DatabaseContextBase databaseContext = DatabaseContexts.First();
			try
			{
				databaseContext.DetectChanges();

				OnBeforeChangesSaved();
				// Runs after the SavingChanges hooks, so events registered by those hooks are
				// included, and before the context's SaveChanges call.
				AddEvents();
				databaseContext.SaveChanges();
				OnChangesSaved();
			}
			catch (Exception)
			{
				OnSavingChangesFailed();
				// Rethrows the original exception after the providers have been told the save
				// failed.
				throw;
			}
		}


		public IWorkspaceQueryContext AsQueryContext()
		{
			return new WorkspaceQueryContextsAdapter(this);
		}


		/// <summary>
		/// Always uses ItemsTagsRepositories whatever target is requested, so all data providers in
		/// this operation share one database context.
		/// </summary>
		public override DatabaseContextBase GetDatabaseContext(TargetResources targetResources)
		{
			DatabaseContextBase context = null;
			if (!mDatabaseContexts.TryGetValue(TargetResources.ItemsTagsRepositories, out context))
			{
				context = mFactory.CreateDatabaseContext(TargetResources.ItemsTagsRepositories, SharedResources);
				context.Initialize(DatabaseAccessMode);
				mDatabaseContexts.Add(TargetResources.ItemsTagsRepositories, context);
			}
			return context;
		}


		private void AddEvents()
		{
			IEnumerable<IWorkspaceEvent> events = WorkspaceEventsRegistry.GetEvents();
			// The registry is emptied before the events reach the provider, so a later SaveChanges
			// does not hand the same events over again.
			WorkspaceEventsRegistry.ClearEvents();
			if (events.Any())
			{
				// If the events provider is created here, it joins DataProviders after
				// OnBeforeChangesSaved has already run. It therefore misses SavingChanges in this
				// save but still receives ChangesSaved.
				IWorkspaceEventsDataProvider workspaceEventsDataProvider = GetDataProvider<IWorkspaceEventsDataProvider>();
				workspaceEventsDataProvider.Add(events);
			}
		}


		private void OnBeforeChangesSaved()
		{
			// Ascending order, so a provider reporting double.MaxValue, such as the serverless
			// events provider, runs its hook last.
			IEnumerable<ITeamworkWorkspaceDataProvider> dataProviders = DataProviders.Cast<ITeamworkWorkspaceDataProvider>().OrderBy(p => p.SavingChangesOrderingPriority);
			foreach (ITeamworkWorkspaceDataProvider provider in dataProviders)
				provider.SavingChanges();
		}


		private void OnChangesSaved()
		{
			// The database save has already succeeded, so an exception here is logged and not
			// rethrown. Providers after the one that threw are not called.
			try
			{
				for (int i = 0; i < DataProviders.Count; i++)
				{
					ITeamworkWorkspaceDataProvider provider = (ITeamworkWorkspaceDataProvider)DataProviders[i];
					provider.ChangesSaved();
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error while calling provider.OnChangesSaved()");
			}

			try
			{
				ChangesSaved?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error while raising ChangesSaved event");
			}
		}


		private void OnSavingChangesFailed()
		{
			try
			{
				// Errors are only logged here, so the exception that SaveChanges rethrows stays
				// the original failure.
				for (int i = 0; i < DataProviders.Count; i++)
				{
					ITeamworkWorkspaceDataProvider provider = (ITeamworkWorkspaceDataProvider)DataProviders[i];
					provider.SavingChangesFailed();
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error while handling OnSavingChangesFailed");
			}
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Drops events that were queued but never saved.
			WorkspaceEventsRegistry.ClearEvents();
		}
		
		public event EventHandler ChangesSaved;


		/// <summary>
		/// Read-only view over the owning command context that shares its providers and database
		/// context. Its Dispose does nothing, so disposing the adapter leaves the command context
		/// open.
		/// </summary>
		private class WorkspaceQueryContextsAdapter : IWorkspaceQueryContext
		{
			private readonly HostedWorkspaceCommandContext mWorkspaceCommandContext;


			public WorkspaceQueryContextsAdapter(HostedWorkspaceCommandContext context)
			{
				mWorkspaceCommandContext = context;
			}


			public IReadOnlyDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
			{
				ICommonDataProvider<TEntity> dataProvider = mWorkspaceCommandContext.GetDataProviderCore<ICommonDataProvider<TEntity>>();
				// Wraps the shared writable provider in ReadOnlyDataProviderProxy.
				return new ReadOnlyDataProviderProxy<TEntity>(dataProvider);
			}
			
			
			public TReadOnlyDataProvider GetDataProvider<TReadOnlyDataProvider>() where TReadOnlyDataProvider : class, IReadOnlyDataProvider
			{
				return mWorkspaceCommandContext.GetDataProvider<TReadOnlyDataProvider>();
			}


			public void Dispose()
			{
				// do nothing.
			}
		}
	}

}
