/*
 * Package metadata: the creation time and the assets it describes.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IUAssetsPackageMetadata
  {
    DateTime CreatedAt { get; }

    IEnumerable<IUassetInfo> Assets { get; }
  }
}
