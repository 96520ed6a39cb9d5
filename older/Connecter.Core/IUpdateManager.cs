/*
 * Update lifecycle contract: Initialize takes the application path and returns an UpdateState, and
 * CheckForUpdate and Wait drive the process. Outcomes arrive as nine plain EventHandler events,
 * from UpdateAvailable and UpToDate through the failure events to CloseAppNow.
 */
using System;

namespace Connecter
{
	public interface IUpdateManager
    {
        UpdateState CurrentState { get; }

        string CurrentVersion { get; }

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
