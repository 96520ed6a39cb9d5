/*
 * Holds the inputs for GetVersionFileContentResultAction: the item's Guid, the SHA-256 hash that
 * names the content, its storage location and a cancellation token. The private setters leave the
 * values fixed once the constructor has set them.
 */
using Connecter.Cryptography;
using System;
using System.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class GetVersionFileContentResultActionParams
  {
    #region Properties

    public Guid ItemGuid
    {
      get;
      private set;
    }

    public SHA256Hash ContentHash
    {
      get;
      private set;
    }

    public Connecter.Model.Items.StorageLocation StorageLocation
    {
      get;
      private set;
    }

    public CancellationToken Cancellation
    {
      get;
      private set;
    }
    #endregion

    public GetVersionFileContentResultActionParams(Guid itemGuid, SHA256Hash hash, Connecter.Model.Items.StorageLocation storageLocation, CancellationToken cancellation)
    {
      ItemGuid = itemGuid;
      ContentHash = hash;
      StorageLocation = storageLocation;
      Cancellation = cancellation;
    }
  }
}
