/*
 * A DbContext base that owns its connection and sets itself up per access mode. Passing
 * contextOwnsConnection as true means that disposing the context also disposes the connection.
 * Initialize turns off lazy loading and proxy creation for every mode. In read mode it also turns
 * off automatic change detection, transaction wrapping for commands and validation on save.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace Connecter.Teamwork.DataAccess
{
    internal abstract class DatabaseContextBase : DbContext
    {
        private bool mIsInitialized;

        public abstract int Priority { get; }

        public ObjectStateManager ObjectStateManager
        {
            get { return ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager; }
        }

        public DatabaseAccessMode AccessMode { get; private set; }

        protected DatabaseContextBase(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
        }

        public void Initialize(DatabaseAccessMode accessMode)
        {
            AccessMode = accessMode;

            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;

            if (accessMode == DatabaseAccessMode.Read)
            {
                // With automatic detection off, changes to tracked entities are not found until
                // DetectChanges is called.
                Configuration.AutoDetectChangesEnabled = false;
                Configuration.EnsureTransactionsForFunctionsAndCommands = false;
                Configuration.ValidateOnSaveEnabled = false;
            }

            // This runs after the base configuration, so an override can change any of those
            // settings.
            OnInitialize(accessMode);

            mIsInitialized = true;
        }

        protected virtual void OnInitialize(DatabaseAccessMode accessMode)
        {}

        public void DetectChanges()
        {
            ChangeTracker.DetectChanges();
        }
    }
}
