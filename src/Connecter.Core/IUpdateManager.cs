/*
 * Declares an updater. Initialize takes the application path and returns an UpdateState, and
 * CurrentState reports the current state. Nine events report outcomes; four of them are failure
 * events, and they share their names with the four Failed states.
 */
using System;
using System.Security;


namespace Connecter
{
    public interface IUpdateManager
    {
        UpdateState CurrentState { get; }

        UpdateState Initialize(string applicationPath);

        void CheckForUpdate();

        void Wait();

        event EventHandler UpdateAvailable;
        event EventHandler UpToDate;
        event EventHandler ReadyToBeInstalled;
        event EventHandler UpdateSuccessful;
        
        event EventHandler CheckingFailed;
        event EventHandler DownloadingFailed;
        event EventHandler ExtractingFailed;
        event EventHandler UpdateFailed;

        event EventHandler CloseAppNow;
    }
}
