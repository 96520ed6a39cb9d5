/*
 * Result of matching for one item: the item, its matched image paths, and a flag for whether any
 * matched.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.IO;


namespace Connecter.Tools {
  public interface IItemsPreviewsMatch {
    IBaseItem Item { get; }

    bool HasMatches { get; }

    IEnumerable<FilePath> MatchedImagesFullPaths { get; }
  }
}
