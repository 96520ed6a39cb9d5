/*
 * Update progress and failure states, numbered 0 to 12 in declaration order. The default value is
 * therefore Checking, not NotInitialized.
 */
namespace Connecter
{
    public enum UpdateState
    {
        Checking,
        Available,
        UpToDate,
        Downloading,
        Ready,
        ReadyWithoutUpdate,
        Extracting,
        CheckingFailed,
        DownloadingFailed,
        ExtractingFailed,
        UpdateFailed,
        NotInitialized,
        InitializationFailed
    }
}
