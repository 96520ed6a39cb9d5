/*
 * Inputs for GetVersionFileContentResultAction: the item, the stored file's hash as a string (null
 * means no file), its storage location, and the token that can cancel the read.
 */
using System;
using System.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class GetVersionFileContentResultActionParams
  {
    public GetVersionFileContentResultActionParams(Guid itemId, string filehash, string downloadLocation, CancellationToken cancellationToken)
    {
      ItemID = itemId;
      FileHash = filehash;
      FileLocation = downloadLocation;
      CancellationToken = cancellationToken;
    }

    public string FileHash { get; }
    public string FileLocation { get; }
    public Guid ItemID { get; }
    public CancellationToken CancellationToken { get; }
  }
}
