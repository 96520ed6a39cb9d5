/*
 * Hands out data providers composed from one assembly catalog and wires each to a database context
 * for the workspace. GetDataProvider asks the container for the export, reads the context type the
 * provider declares, and fetches that context from a dictionary, creating it on first use with the
 * workspace as its constructor argument, then initializes the provider with it. Providers
 * declaring the same context type share one context instance for the factory's lifetime.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;

namespace Connecter.Personal.DataAccess
{
    public class DataProviderFromAssemblyFactory : IDataProviderFactory
    {
        #region Private vars
        readonly Dictionary<Type, IWorkspaceDatabaseContext> mObjectContexts;
        readonly CompositionContainer mCompositionContainer;
        readonly Object mWorkspace;
        #endregion

        /// <summary>
        /// Gets the data provider database contexts.
        /// </summary>
        public IEnumerable<IWorkspaceDatabaseContext> DatabaseContexts
        {
            // Only contexts created by earlier GetDataProvider calls appear here.
            get { return mObjectContexts.Values; }
        }
        
        public DataProviderFromAssemblyFactory(object workspace, AssemblyCatalog catalog)
        {
            mWorkspace = workspace;
            mCompositionContainer = new CompositionContainer(catalog);
            mObjectContexts = new Dictionary<Type, IWorkspaceDatabaseContext>();
        }

        /// <summary>
        /// Gets the data provider and initializes it with its database context.
        /// </summary>
        public TDataProvider GetDataProvider<TDataProvider>()
        {
            TDataProvider dataProvider = mCompositionContainer.GetExportedValue<TDataProvider>();      
            // The export must implement IWorkspaceDataProvider; otherwise the as-cast yields null
            // and the next line dereferences it.
            IWorkspaceDataProvider provider = dataProvider as IWorkspaceDataProvider;

            Type contextType = provider.ObjectContextType;
            IWorkspaceDatabaseContext context = GetContext(contextType);
             
            provider.Initialize(context);
            return dataProvider;
        }

        private IWorkspaceDatabaseContext GetContext(Type contextType)
        {
            IWorkspaceDatabaseContext context = null;
            if(!mObjectContexts.TryGetValue(contextType, out context))
            {
                context = Activator.CreateInstance(contextType, mWorkspace) as IWorkspaceDatabaseContext;
                mObjectContexts.Add(contextType, context);
            }

            return context; 
        }
    }
}
