namespace Connecter.Services
{
    /// <summary>
    /// The state runs from NotStarted through Loading to StoppedLoading.
    /// </summary>
    public enum LoadingDialogLoadingState
    {
        NotStarted,
        Loading,
        StoppedLoading
    }
}
