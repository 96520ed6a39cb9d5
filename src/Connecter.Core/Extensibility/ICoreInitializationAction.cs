namespace Connecter.Extensibility
{
    /// <summary>
    /// An action which should be executed on each application startup once the core
    /// moment is finished and while the application main window is still being created.
    ///
    /// The core moment just after the core services are initialized and when the WPF
    /// Application class becomes created. This is the earlier moment where code could
    /// be executed.
    /// On further moments the user interface is created and MEF is able to compose it.
    /// </summary>
    public interface ICoreInitializationAction : IOrderable
    {
        /// <summary>
        /// Runs synchronously in the core phase, before MEF can compose the user interface.
        /// </summary>
        void Execute();
    }
}
