namespace Connecter.Services
{
    /// <summary>
    /// The state runs from NotStarted through Loading to StoppedLoading.
    /// </summary>
    public enum LoadingDialogLoadingState
    {
        NotStarted,
        Loading,
        StoppedLoading,
        // The names the loading dialog uses for the same states.
        Unknown = NotStarted,
        Started = Loading,
        Stopping = StoppedLoading
    }
}
