namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Normal reports errors to the user; Silent stops without any notice.
    /// </summary>
    enum AddNewVersionCommandActionMode
    {
        /// <summary>
        /// Notify user about errors
        /// </summary>
        Normal,

        /// <summary>
        /// Do not notify user about any errors, just stop
        /// </summary>
        Silent
    }
}
