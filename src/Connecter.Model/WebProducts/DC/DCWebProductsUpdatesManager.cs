/*
 * Links background product updates to the user session. When a user logs in, it creates and starts
 * a DCUserWebProductsUpdater for that user, using the configured check interval. When the user
 * logs out, it stops that updater. The updater's callbacks arrive through the dispatcher and are
 * raised again as this class's NewProductsAvailable, ConnectionLost and ConnectionRestored events,
 * each with its matching event args. At most one updater exists at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Services;
using sybelio.api.Rest.DC;
using sybelio.Diagnostics;
using Connecter.Model.Web;
using Connecter.Tools;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// The shared creation policy gives one instance per container, so the login and logout events
    /// are subscribed to only once.
    /// </summary>
    [Export(typeof(IDCWebProductsUpdatesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DCWebProductsUpdatesManager : IDCWebProductsUpdatesManager
    {
        private readonly IDcRestAPI mDcRestApi;
        private readonly IDispatcherService mDispatcher;
        private readonly IDCWebProductsCache mProductsCache;
        private readonly ISettingsManager mSettingsManager;
        private readonly IDCWebAccountManager mAccountManager;
        private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;
        private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

        private DCUserWebProductsUpdater mDCUserWebProductsUpdater;

        public event NewProductsAvailableEventHandler NewProductsAvailable;
        public event ConnectionLostEventHandler ConnectionLost;
        public event ConnectionRestoredEventHandler ConnectionRestored;
        
        [ImportingConstructor]
        public DCWebProductsUpdatesManager(IDcRestAPI dcRestApi, IDCWebProductsCache productsCache, IDispatcherService dispatcher, ISettingsManager settingsManager, IDCWebAccountManager accountManager, IDCWebProductsServiceProvider dCWebProductsServiceProvider, IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider)
        {
            mDcRestApi = dcRestApi;
            mDispatcher = dispatcher;
            mProductsCache = productsCache;
            mSettingsManager = settingsManager;
            mAccountManager = accountManager;
            mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
            mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;

            mAccountManager.UserLoggedIn += OnUserLoggedInEventHandler;
            mAccountManager.UserLoggedOut += OnUserLoggedOutEventHandler;   
        }

        private void StartUpdater()
        {
            // Stops any previous updater first, so a second login without a logout does not leave
            // two updaters running.
            StopUpdater();

            var user = mAccountManager.LoggedInUser;
            mDCUserWebProductsUpdater = new DCUserWebProductsUpdater(user, mDcRestApi, mDispatcher, mProductsCache, mDCWebProductsServiceProvider, mWebProductsWorkspaceServiceProvider,
                                                                     mSettingsManager.ProductUpdatesCheckInterval, OnNewProductdsAvailable, OnConnectionRestored, OnConnectionLost);
            mDCUserWebProductsUpdater.Start();
        }

        private void StopUpdater()
        {
            if(mDCUserWebProductsUpdater != null)
            {
                mDCUserWebProductsUpdater.Stop();
                // Clearing the reference makes a second StopUpdater call do nothing.
                mDCUserWebProductsUpdater = null;
            }
        }

        private void OnConnectionRestored()
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var connectionRestoredEvent = ConnectionRestored;
            if(connectionRestoredEvent != null)
            {
                var args = new ConnectionRestoredEventArgs();
                connectionRestoredEvent(this, args);
            }
        }

        private void OnConnectionLost(Exception ex)
        {
            // Same local copy pattern; the exception passed in by the updater is carried in
            // ConnectionLostEventArgs.
            var connectionLostEvent = ConnectionLost;
            if(connectionLostEvent != null)
            {
                var args = new ConnectionLostEventArgs(ex);
                connectionLostEvent(this, args);
            }
        }

        private void OnNewProductdsAvailable(IEnumerable<IWebProduct> products)
        {
            // Same local copy pattern; the product sequence is passed on to subscribers unchanged.
            var newProdAvailable = NewProductsAvailable;
            if (newProdAvailable != null)
            {
                var args = new NewProductsAvailableEventArgs(products);
                newProdAvailable(this, args);
            }
        }

        private void OnUserLoggedInEventHandler(object sender, EventArgs e)
        {
            StartUpdater();
        }

        private void OnUserLoggedOutEventHandler(object sender, EventArgs e)
        {
            StopUpdater();
        }

    }
}
