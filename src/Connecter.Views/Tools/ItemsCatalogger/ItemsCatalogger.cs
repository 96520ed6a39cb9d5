/*
 * A tool plugin opens a modeless catalogue window owned by the application's main window, and its
 * availability follows the AddItemsToTag permission. Availability is computed when the plugin is
 * constructed and recomputed whenever permissions change. A HideInternalFeaturesMessage forces it
 * to Disabled, but a later permissions change can set it back to Enabled.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

using Connecter.Services;
using Connecter.Views;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Views.ItemsCatalogger;

namespace Connecter.Tools.ItemsCatalogger
{
    internal class ItemsCatalogger : ToolPluginBase
    {
        readonly IDispatcherService mDispatcher;
        readonly IPermissionsManager mPermissionsManager;

        [ImportingConstructor]
        public ItemsCatalogger(IDispatcherService dispatcher, IPermissionsManager permissionsManager) :
            base("(INT) RALNEZO Tagging Tool", GetAvailability(permissionsManager), double.MaxValue)
        {
            mDispatcher = dispatcher;
            mPermissionsManager = permissionsManager;
            mPermissionsManager.PermissionsChanged += OnPermissionsChangedEventHandler;
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        /// <summary>
        /// Static so it can run inside the base constructor call, before the instance fields are
        /// assigned.
        /// </summary>
        private static PluginAvailability GetAvailability(IPermissionsManager permissionsManager)
        {
            if (!permissionsManager.HasPermissionsFor(ItemPermissions.AddItemsToTag))
                return PluginAvailability.Disabled;
            return PluginAvailability.Enabled;
        }  

        public override void Run()
        {
            // Checks the permission again at run time instead of relying on Availability alone.
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.AddItemsToTag))
                return;
            var window = new ItemsCataloggerWindow { Owner = Application.Current.MainWindow };
            window.Show();           
        }

        #region [Private methods]

        void OnPermissionsChangedEventHandler(object sender, EventArgs e)
        {
            // BeginInvoke sets Availability asynchronously on the dispatcher's thread, not on the
            // thread that raised the event.
            mDispatcher.BeginInvoke(() => Availability = GetAvailability(mPermissionsManager));
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            Availability = PluginAvailability.Disabled;
        }

        #endregion
    }
}
