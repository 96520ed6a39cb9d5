/*
 * Bundles the inputs for locating and starting a dedicated app instance proxy into one object
 * whose values are set once by the constructor and cannot be changed afterwards from outside the
 * class.
 */
namespace Connecter.Components.Integration
{
    class LocateAndStartAppProxyActionParams
    {
        public bool HasRunningInstance { get; private set; }
        public DedicatedInstanceInfo DedicatedInstanceInfo { get; private set; }
        public AutoStopSettings AutoStopSettings { get; private set; }
        public DedicatedInstanceKeepAliveSettings KeepAliveSettings { get; private set; }
        public ServiceMode ServiceMode { get; private set; }
        public IDedicatedInstanceStarterAdditionalData AdditionalStartedData { get; private set; }

        /// <summary>
        /// Stores each argument as given with no checks, so null references pass straight through;
        /// parameter names differ slightly from the properties they fill, such as
        /// dedicatedInstanceData going to DedicatedInstanceInfo.
        /// </summary>
        public LocateAndStartAppProxyActionParams(
            bool hasRunningInstance,
            DedicatedInstanceInfo dedicatedInstanceData,
            AutoStopSettings autoStopSettings,
            DedicatedInstanceKeepAliveSettings keepAliveSetting,
            ServiceMode serviceMode,
            IDedicatedInstanceStarterAdditionalData additionalStartedData)
        {
            HasRunningInstance = hasRunningInstance;
            DedicatedInstanceInfo = dedicatedInstanceData;
            ServiceMode = serviceMode;
            AutoStopSettings = autoStopSettings;
            KeepAliveSettings = keepAliveSetting;
            AdditionalStartedData = additionalStartedData;
        }
    }
}
