namespace Connecter
{
    /// <summary>
    /// The first two values are normal outcomes; the rest are failures.
    /// </summary>
    public enum UpdateState
    {
        NoUpdateAvailable,
        UpdateReadyToInstall,

        FailedToCheckForUpdate,
        UpdateFailedToDownload,
        InitializationFailed
    }
}
