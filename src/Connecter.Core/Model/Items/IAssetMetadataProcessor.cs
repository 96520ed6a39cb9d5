/*
 * Consumes asset metadata in batches, shaped as a start call, then ProcessAsync batches, then an
 * end call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IAssetMetadataProcessor
  {
    Task StartProcessingAsync();

    Task ProcessAsync( IEnumerable<AssetMetadataData> metadataBatch );
    
    Task EndProcessingAsync();
  }
}
