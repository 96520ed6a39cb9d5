using System;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Shows a loading indicator only when loading lasts longer than the delay: Start reports true
    /// once the delay has passed, Stop cancels a pending report and reports false.
    /// </summary>
    internal class DelayedLoadingIndicatorHelper
    {
        private readonly Action<bool> mSetIsLoading;
        private readonly DelayedOperationHelper mDelayedShow;

        public DelayedLoadingIndicatorHelper(double delayInSeconds, Action<bool> setIsLoading)
        {
            mSetIsLoading = setIsLoading;
            mDelayedShow = new DelayedOperationHelper(TimeSpan.FromSeconds(delayInSeconds), () => mSetIsLoading(true));
        }

        public void Start()
        {
            mDelayedShow.StartDelayedOperation();
        }

        public void Stop()
        {
            mDelayedShow.CancelDelayedOperation();
            mSetIsLoading(false);
        }
    }
}
