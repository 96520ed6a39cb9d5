/*
 * Adapts one custom property of an item to IPropertyAccessor, so that a DynamicAttribute can read
 * it and write it. A read returns the instance's current Value directly. A write goes
 * asynchronously through the custom-properties manager; a failure is logged and shown as a warning
 * popup instead of being thrown. Change events from the instance are raised again as ValueChanged
 * through the dispatcher service. Dispose removes the subscription to the instance, and
 * DynamicAttribute.Dispose calls it.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.Threading.Tasks;

namespace Connecter.Views
{
    internal class CustomPropertyAccessor : IPropertyAccessor, IDisposable
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly Connecter.Model.BusinessObjects.IContainCustomProperties mItem;
        private readonly Connecter.Model.Items.IItemCustomPropertiesManager mItemCustomPropertiesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        internal ICustomPropertyInstance CustomPropertyInstance { get; private set; } 


        public object Object => mItem;

        /// <summary>
        /// A custom property is always editable from the accessor's side;
        /// DynamicAttribute.IsReadOnly still takes the control's flag into account.
        /// </summary>
        public bool IsReadOnly => false;

        public event EventHandler ValueChanged;


        public CustomPropertyAccessor(IDispatcherService dispatcherService, IPopupNotificationsQueue popupNotificationsQueue, IItemCustomPropertiesManager itemCustomPropertiesManager, IContainCustomProperties item, ICustomPropertyInstance customProperty)
        {
            mDispatcherService = dispatcherService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemCustomPropertiesManager = itemCustomPropertiesManager;
            mItem = item;
            CustomPropertyInstance = customProperty;
            // The subscription lasts until Dispose.
            CustomPropertyInstance.ValueChanged += OnCustomPropertyInstanceValueChangedEventHandler;
        }


        public object GetValue()
        {
            return CustomPropertyInstance.Value;
        }

        /// <summary>
        /// This is async void, so the caller returns before the manager finishes. Any exception has
        /// to be caught here because it cannot reach the caller. The local instance's Value is not
        /// assigned here.
        /// </summary>
        public async void SetValue(object value)
        {
            try
            {
                await mItemCustomPropertiesManager.SetCustomPropertyValueAsync(CustomPropertyInstance, value);
            }
            catch(Exception ex)
            {
                // The log write is queued on the thread pool, and only the warning popup is pushed
                // from the current thread.
                Task.Run(() => { Log.Error(ex, "Error while updating custom property"); });
                mPopupNotificationsQueue.PushWarnNotification("Updating custom property failed", null);
            }
        }

        private void OnCustomPropertyInstanceValueChangedEventHandler(object sender, EventArgs e)
        {
            // The forwarded event is raised through the dispatcher service, not directly on the
            // thread that raised the instance's event, so DynamicAttribute's sync, which sets
            // bound properties, runs there.
            mDispatcherService.Invoke(() =>
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Dispose()
        {
            CustomPropertyInstance.ValueChanged -= OnCustomPropertyInstanceValueChangedEventHandler;
        }
    }
}
