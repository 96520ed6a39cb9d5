/*
 * Contract that updates assets in Max files asynchronously and returns one result sequence;
 * showLoading defaults to true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model;

namespace Connecter.ViewModels.ManageExternalFiles
{
  internal interface IExternalFilesUpdater
  {
    Task<IEnumerable<UpdateMaxAssetsResult>> UpdateAssetsInMaxFilesAsync(IEnumerable<ExternalFileViewModel> files,
      bool showLoading = true);
  }
}
