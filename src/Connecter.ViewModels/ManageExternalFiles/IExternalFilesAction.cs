/*
 * Contract for an action that names its affected external files and runs asynchronously.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Connecter.ViewModels.ManageExternalFiles
{
  internal interface IExternalFilesAction
  {
    IEnumerable<ExternalFileViewModel> AffectedExternalFiles { get; }
    Task ExecuteAsync();
  }
}
