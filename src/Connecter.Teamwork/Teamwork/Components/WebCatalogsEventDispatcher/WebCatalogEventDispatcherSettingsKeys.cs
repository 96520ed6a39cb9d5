namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Keys of the dispatcher's progress in its own section of the workspace's shared settings
    /// (see ToDBStateStorage).
    /// </summary>
    internal enum WebCatalogEventDispatcherSettingsKeys : ushort
    {
        LastEventID = 1,
        State = 2,
        StepError = 3
    }
}
