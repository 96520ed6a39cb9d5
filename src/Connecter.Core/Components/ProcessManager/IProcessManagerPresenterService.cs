namespace Connecter.Components.ProcessManager
{
    /// <summary>
    /// Service for showing the process manager window.
    /// </summary>
    public interface IProcessManagerPresenterService : IDispatcherObject<IProcessManagerPresenterService>
    {
        /// <summary>
        /// Show the process manager window.
        /// </summary>
        void Show();
    }
}
