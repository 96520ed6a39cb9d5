using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.ViewModels.ExternalFiles
{
    /// <summary>
    /// Represents a manager of external files.
    /// </summary>
    internal interface IExternalFilesAction
    {
        /// <summary>
        /// Returns a list of the external files affected by this action.
        /// </summary>
        IEnumerable<ExternalFileViewModel> AffectedExternalFiles { get; }

        /// <summary>
        /// Executes the action.
        /// </summary>
        Task ExecuteAsync();
    }
}
