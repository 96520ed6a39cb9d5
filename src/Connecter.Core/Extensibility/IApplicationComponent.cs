namespace Connecter.Extensibility
{
    /// <summary>
    /// Services which should be notified on application startup and shutdown which have not been
    /// modeled as startup and shutdown action implementations
    /// </summary>
    public interface IApplicationComponent
    {
        /// <summary>
        /// Returning Discard drops the component, so it receives no further lifecycle calls.
        /// </summary>
        AppComponentInitResult Initialize();
        void Start();
        /// <summary>
        /// BeforeShutDown and ShutDown are separate steps, so work can run before the final
        /// shutdown.
        /// </summary>
        void BeforeShutDown();
        void ShutDown();
        void ReleaseResources();
    }

    /// <summary>
    /// Use values "Keep" or "Discard" to specify the 
    /// intented object longevity state (having been
    /// 'kept' or 'discarded')
    /// </summary>
    public enum AppComponentInitResult
    {
        Keep,
        Discard
    }
}
