/*
 * Gives a command delegate data providers that can write, and saves every object context those
 * providers touched in one pass. SaveChanges first snapshots each context's added, modified and
 * deleted entities. It then notifies the providers and saves each context in turn. On failure it
 * reverts the snapshots, notifies the providers and rethrows; on success it confirms the snapshots
 * and raises ChangesSaved. Dispose ends the operation on every provider the context handed out.
 */
using Connecter.DataAccess;
using sybelio.Diagnostics;
using System;
using System.Data;
using System.Data.Objects;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
    public class WorkspaceCommandContext : WorkspaceContextBase, IWorkspaceCommandContext, IDisposable
    {
        public event EventHandler ChangesSaved;

        public WorkspaceCommandContext(IDataProviderFactory contextFactory)
            : base(contextFactory)
        {

        }

        public ICommonDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
        {
            return GetDataProviderCore<ICommonDataProvider<TEntity>>();
        }

        public TDataProvider GetDataProvider<TDataProvider>() where TDataProvider : class, IDataProvider
        {
            return GetDataProviderCore<TDataProvider>();
        }

        /// <summary>
        /// Workspace events passed to a command context are dropped; the body is empty.
        /// </summary>
        public void AddEvent(IWorkspaceEvent evnt)
        {
            // Ignore
        }

        public void SaveChanges()
        {
            // Snapshots are taken before any save, because each EntitiesState calls DetectChanges
            // and copies the pending entity lists that a successful save would clear.
            var states = ObjectContexts.Select(c => new EntitiesState(c)).ToArray ();

            try
            {
                OnSavingChanges ();

                foreach (var context in ObjectContexts)
	            {
                    // Contexts are saved one at a time with no surrounding transaction here, so if
                    // the second context fails after the first has saved, the revert below still
                    // runs over the snapshots of both.
                    context.SaveChanges();
	            }
            }
            catch (Exception)
            {
                OnSavingChangesFailed (states);

                throw;
            }

            // Reached only when every context saved; failures inside confirmation or the event
            // handlers are logged and never thrown back to the caller.
            OnChangesSaved(states);         
        }

        public void Dispose()
        {
            foreach (var provider in Providers)
            {
                provider.OperationEnded ();
            }

            // Clears the workspace events registry when the command context ends.
            WorkspaceEventsRegistry.ClearEvents (); // Ignore events
        }

        public IWorkspaceQueryContext AsQueryContext()
        {
            // The new query context shares the factory but starts with empty provider and context
            // sets; nothing obtained through this command context carries over.
            return new WorkspaceQueryContext(DataProviderFactory);
        }

        private void OnSavingChanges()
        {
            foreach (var dataProvider in Providers)
            {
                dataProvider.SavingChanges();
            }
        }

        private void OnChangesSaved(EntitiesState[] states)
        {
            try
            {
                foreach (var state in states)
                {
                    state.ConfirmChanged();
                }

                foreach (var dataProvider in Providers)
                {
                    dataProvider.ChangesSaved();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while calling OnChangesSaved");
            }

            // Kept in its own try so ChangesSaved is still raised even when confirming snapshots
            // or notifying providers has just failed.
            try
            {
                var handlers = ChangesSaved;
                if (handlers != null)
                    handlers(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while raising ChangesSaved event");
            }
        }

        private void OnSavingChangesFailed(EntitiesState[] states)
        {
            try
            {
                foreach (var state in states)
                {
                    state.RevertChanges();
                }

                foreach (var dataProvider in Providers)
                {
                    dataProvider.SavingChangesFailed();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while handling OnSavingChangesFailed");
            }
        }

        /// <summary>
        /// Snapshot of one database context's pending entities, taken before saving so a later
        /// confirm or revert knows which objects were affected.
        /// </summary>
        private class EntitiesState
        {
            private readonly IWorkspaceDatabaseContext mContext;
            private readonly object[] mDeletedEntities;
            private readonly object[] mModifiedEntities;
            private readonly object[] mAddedEntities;

            public EntitiesState (IWorkspaceDatabaseContext context)
            {
                mContext = context;

                mContext.DetectChanges();

                mDeletedEntities = mContext.GetEntitiesWithState(EntityState.Deleted).ToArray ();
                mAddedEntities = mContext.GetEntitiesWithState(EntityState.Added).ToArray ();
                mModifiedEntities = mContext.GetEntitiesWithState(EntityState.Modified).ToArray ();
            }

            public void ConfirmChanged()
            {
                foreach (var deletedEntity in mDeletedEntities)
                {
                    // Reflection requires a public property named ID that accepts an int; if an
                    // entity has none, GetProperty returns null, and the exception raised here is
                    // logged by OnChangesSaved.
                    deletedEntity.GetType ().GetProperty ("ID").SetValue (deletedEntity, 0);
                }
            }


            public void RevertChanges()
            {
                foreach (var addedEntity in mAddedEntities)
                {
                    // Added entities are detached rather than refreshed, so the context stops
                    // tracking objects that the store has no rows for.
                    mContext.ChangeObjectState(addedEntity, EntityState.Detached);
                }

                var entitiesToRevert = mDeletedEntities.Concat(mModifiedEntities);

                if (entitiesToRevert.Any ())
                {
                    // Reloads the entities from the store, replacing their current values.
                    // Refresh is called only when there is something to refresh.
                    mContext.Refresh (RefreshMode.StoreWins, entitiesToRevert);
                }
            }
        }
    }
}
