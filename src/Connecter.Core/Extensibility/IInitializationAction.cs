namespace Connecter.Extensibility
{
    /// <summary>
    /// An action which should be executed on each application startup between the main window
    /// has been created and the startup actions are being executed on a background thread.
    ///
    /// In essence init actions and startup actions are the same thing; just executed in different
    /// moments. However this interface is deprecated in favor of the IStartupAction
    /// </summary>
    public interface IInitializationAction : IOrderable
    {
        /// <summary>
        /// Runs synchronously; IStartupAction is preferred for new code.
        /// </summary>
        void Execute();
    }
}
