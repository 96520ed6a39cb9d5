namespace Connecter.Extensibility
{
    /// <summary>
    /// Systemwide component which has its own lifecycle and
    /// is notfied by the bootstrapper before and after the components are started and shutdown
    /// </summary>
    public interface IApplicationComponent
    {
        /// <summary>
        /// Called when it the application was started
        /// </summary>
        AppComponentInitResult Initialize();

        /// <summary>
        /// Called when all application componetns have initialized
        /// </summary>
        void Start();

        /// <summary>
        /// Called before the application is shutdown
        /// </summary>
        void BeforeShutDown();

        /// <summary>
        /// Called after the application is shutdown
        /// </summary>
        void ShutDown();
    }
}
