
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Same two modes as for adding a version: report errors, or stop quietly.
    /// </summary>
    enum UpdateToLatetsVersionCommandActionMode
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
