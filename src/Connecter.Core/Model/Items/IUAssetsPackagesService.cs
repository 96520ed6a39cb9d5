/*
 * Reads a package's metadata or its entry list, either from an open stream or from a file path.
 * Every call takes a cancellation token and returns a result object.
 */
using Connecter.IO;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IUAssetsPackagesService
  {
    Task<ReadUAssetPackageMetadataResult> ReadMetadataAsync( Stream stream, CancellationToken cancellation );

    Task<ReadUAssetPackageMetadataResult> ReadMetadataAsync( FilePath filePath, CancellationToken cancellation );

    Task<ReadUAssetPackageEntriesResult> ReadEntriesAsync( Stream stream, CancellationToken cancellation );

    Task<ReadUAssetPackageEntriesResult> ReadEntriesAsync( FilePath filePath, CancellationToken cancellation );
  }
}
