/*
 * Base class for workspace operation contexts. It creates database contexts on first request,
 * caching one per target resource, and data providers on first request, caching them by type, both
 * through the factory. Each new context is initialized with the operation's access mode. Each new
 * provider is initialized with this context. On dispose, providers are notified first, then every
 * cached database context is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model;
using sybelio;
using sybelio.Diagnostics;


namespace Connecter.Teamwork.DataAccess
{

	internal abstract class WorkspaceOperationContextBase : IWorkspaceOperationContext
	{
		protected readonly ITeamworkDataAccessFactory mFactory;
		private readonly List<IDataProvider> mDataProviders;
		private bool mIsDisposed = false;
		/// <summary>
		/// One database context per TargetResources value; it is filled only through
		/// GetDatabaseContext.
		/// </summary>
		protected readonly Dictionary<TargetResources, DatabaseContextBase> mDatabaseContexts;
		public abstract OperationType OperationType { get; }


		public AttributesRoute RepositoryAttributesRoute { get; private set; }

		public SharedResources SharedResources { get; private set; }

		public DatabaseAccessMode DatabaseAccessMode { get; private set; }

		public TeamworkWorkspaceAccessData AccessData { get; private set; }

		protected IEnumerable<DatabaseContextBase> DatabaseContexts { get { return mDatabaseContexts.Values; } }

		protected IReadOnlyList<IDataProvider> DataProviders { get { return mDataProviders; } }


		protected WorkspaceOperationContextBase(ITeamworkDataAccessFactory factory, DatabaseAccessMode accessMode, TeamworkWorkspaceAccessData accessData, SharedResources sharedResources, AttributesRoute repositoryAttributesRoute)
		{
			mFactory = factory;
			AccessData = accessData;
			SharedResources = sharedResources;
			RepositoryAttributesRoute = repositoryAttributesRoute;
			DatabaseAccessMode = accessMode;
			mDataProviders = new List<IDataProvider>();
			mDatabaseContexts = new Dictionary<TargetResources, DatabaseContextBase>();
		}


		public virtual DatabaseContextBase GetDatabaseContext(TargetResources targetResources)
		{
			DatabaseContextBase context = null;
			if (!mDatabaseContexts.TryGetValue(targetResources, out context))
			{
				context = mFactory.CreateDatabaseContext(targetResources, SharedResources);
				// Initialization with the access mode happens before caching. For shared contexts,
				// this is the step that takes a reader or writer lock count.
				context.Initialize(DatabaseAccessMode);
				mDatabaseContexts.Add(targetResources, context);
			}
			return context;
		}


		public TDataProvider GetDataProvider<TDataProvider>() where TDataProvider : class, IDataProvider
		{
			return GetDataProviderCore<TDataProvider>();
		}


		protected TDataProvider GetDataProviderCore<TDataProvider>() where TDataProvider : class, IDataProvider
		{
			Type providerType = typeof(TDataProvider);
			// Matching is by assignability, so asking for an interface returns the first cached
			// provider that implements it, and no second instance is created.
			IDataProvider provider = mDataProviders.FirstOrDefault(p => providerType.IsAssignableFrom(p.GetType()));
			if (provider == null)
			{
				provider = mFactory.CreateDataProvider<TDataProvider>(OperationType);
				mDataProviders.Add(provider);
				// Every provider built here must implement ITeamworkWorkspaceDataProvider, because
				// the result of the as-cast is called without a null check.
				ITeamworkWorkspaceDataProvider workspaceDataProvider = provider as ITeamworkWorkspaceDataProvider;
				workspaceDataProvider.Initialize(this);
			}
			return provider as TDataProvider;
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		protected virtual void Dispose(bool disposing)
		{
			// A second Dispose call does nothing.
			if (!mIsDisposed)
			{
				if (disposing)
				{
					try
					{
						// Provider notifications run while the database contexts are still open.
						// Errors here are only logged, so the contexts are disposed anyway.
						for (int i = 0; i < DataProviders.Count; i++)
						{
							ITeamworkWorkspaceDataProvider provider = (ITeamworkWorkspaceDataProvider)DataProviders[i];
							provider.DisposingContext();
						}
					}
					catch (Exception exception)
					{
						Log.Error(exception, "Error while calling TeamworkWorkspaceDataProviders.DisposingContext");
					}

					try
					{
						foreach (DatabaseContextBase databaseContext in DatabaseContexts)
							databaseContext.Dispose();
					}
					catch (Exception exception)
					{
						// A failure while releasing database contexts is not swallowed. It is
						// rethrown as UnrecoverableException with the original as inner exception.
						throw new UnrecoverableException("Error while releasing workspace resources!", exception);
					}
				}
			}
			mIsDisposed = true;
		}
	}

}
