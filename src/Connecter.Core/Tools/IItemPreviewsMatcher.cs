/*
 * Runs preview matching over directories with the given settings, reporting through a progress
 * object that also carries cancellation.
 */
using System.Collections.Generic;
using Connecter.IO;
using System.Threading.Tasks;


namespace Connecter.Tools {
  public interface IItemPreviewsMatcher {
    Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings,
                            IPreviewsMatchProgress progress);
  }
}
