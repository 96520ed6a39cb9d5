// Stand-in for wyDay.Controls.AutomaticUpdaterBackend (the AutomaticUpdater's UI-less backend that
// talks to the external updater program), with the members Connecter.UpdateManager uses.
// Plain: no updater program and no update service exist here, so nothing is ever downloaded or
// installed; a check ends at once with CheckingFailed saying so.
using System;
using System.Diagnostics;
using System.IO;

namespace wyDay.Controls
{
    public enum UpdateStepOn
    {
        Nothing,
        Checking,
        DownloadingUpdate,
        ExtractingUpdate,
        UpdateReadyToInstall
    }

    public class BeforeArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class SuccessArgs : EventArgs
    {
        public string Version { get; set; }
    }

    public class FailArgs : EventArgs
    {
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
    }

    public delegate void BeforeHandler(object sender, BeforeArgs e);
    public delegate void SuccessHandler(object sender, SuccessArgs e);
    public delegate void FailHandler(object sender, FailArgs e);

    public class AutomaticUpdaterBackend
    {
        public AutomaticUpdaterBackend(bool keepResponsesUntilFlushed)
        {
            UpdateStepOn = UpdateStepOn.Nothing;
        }

        public string GUID { get; set; }
        public string Version { get; private set; }
        public DateTime LastCheckDate { get; private set; }
        public UpdateStepOn UpdateStepOn { get; private set; }
        /// <summary>Never true: no update is ever waiting to be installed.</summary>
        public bool ClosingForInstall { get { return false; } }

        public event EventHandler CloseAppNow;
        public event BeforeHandler BeforeChecking;
        public event BeforeHandler BeforeDownloading;
        public event BeforeHandler BeforeExtracting;
        public event EventHandler UpdateAvailable;
        public event SuccessHandler UpToDate;
        public event EventHandler ReadyToBeInstalled;
        public event SuccessHandler UpdateSuccessful;
        public event FailHandler CheckingFailed;
        public event FailHandler DownloadingFailed;
        public event FailHandler ExtractingFailed;
        public event FailHandler UpdateFailed;

        /// <summary>Reads the version of the application file the updater is set up for.</summary>
        public void Initialize(string applicationPath)
        {
            if (!string.IsNullOrEmpty(applicationPath) && File.Exists(applicationPath))
                Version = FileVersionInfo.GetVersionInfo(applicationPath).FileVersion;
        }

        public void AppLoaded()
        {
        }

        /// <summary>No responses are ever queued here, so there is nothing to hand on.</summary>
        public void FlushResponses()
        {
        }

        public void ForceCheckForUpdate(bool recheck)
        {
            var before = new BeforeArgs();
            BeforeChecking?.Invoke(this, before);
            if (before.Cancel)
                return;

            LastCheckDate = DateTime.Now;
            UpdateStepOn = UpdateStepOn.Nothing;
            CheckingFailed?.Invoke(this, new FailArgs
            {
                ErrorTitle = "Update check failed",
                ErrorMessage = "No update service is available in this build."
            });
        }
    }
}
