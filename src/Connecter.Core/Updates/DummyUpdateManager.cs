/*
 * Acts as an update manager that never updates: it reports NotInitialized whatever path it is
 * given, answers every check by raising UpToDate synchronously on the caller's thread, and returns
 * from Wait at once.
 */
using System;

namespace Connecter.Updates
{
    class DummyUpdateManager : IUpdateManager
    {
        public UpdateState CurrentState
        {
            get { return UpdateState.NotInitialized; }
        }

        public UpdateState Initialize(string applicationPath)
        {
            return UpdateState.NotInitialized;
        }

        public void CheckForUpdate()
        {
            RaiseUpToDate();
        }

        public void Wait()
        {
        }



        /// <summary>
        /// Of these events only UpToDate is ever raised by this class; subscribers to the rest are
        /// never called.
        /// </summary>
        public event EventHandler UpdateAvailable;
        public event EventHandler UpToDate;
        public event EventHandler ReadyToBeInstalled;
        public event EventHandler UpdateSuccessful;
        public event EventHandler CheckingFailed;
        public event EventHandler DownloadingFailed;
        public event EventHandler ExtractingFailed;
        public event EventHandler UpdateFailed;
        public event EventHandler CloseAppNow;


        private void RaiseUpToDate()
        {
            var upToDate = UpToDate;
            if (upToDate != null)
            {
                upToDate(this, EventArgs.Empty);
            }
        }
    }
}
