using Connecter.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.ViewModels.ExternalFiles
{
    /// <summary>
    /// Represents a manager used for updating the assets in the 3DS Max session with their newly assigned external files.
    /// </summary>
    internal interface IExternalFilesUpdater
    {
        /// <summary>
        /// Sets the referenced asset in files with the selected new external file.
        /// </summary>
        /// <param name="files">The list of files and their new external file.</param>
        /// <param name="showLoading">While updating the assets this method will show a loading window by default. Use this setting to suppress that window.</param>
        /// <returns>A list of results pertaining to the given external files.</returns>
        Task<IEnumerable<UpdateMaxAssetsResult>> UpdateAssetsInMaxFilesAsync(IEnumerable<ExternalFileViewModel> files, bool showLoading = true);
    }
}
