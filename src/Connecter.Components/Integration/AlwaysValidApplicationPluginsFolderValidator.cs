/*
 * Implements the plugins-folder validator by accepting any directory path without inspecting it.
 */
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal class AlwaysValidApplicationPluginsFolderValidator : IApplicationPluginsFolderValidator
    {
        /// <summary>
        /// Shared instance: the class holds no state, so one object can serve every caller.
        /// </summary>
        public static readonly AlwaysValidApplicationPluginsFolderValidator Instance = new AlwaysValidApplicationPluginsFolderValidator();

        #region IApplicationPluginsFolderValidator Members

        public bool Validate(DirectoryPath directoryPath)
        {
            return true;
        }
        #endregion
    }
}
