/*
 * Describes which previews to remove from one item and with what options. The single-preview
 * constructor wraps the preview in a one-element array and delegates, so Previews is always a
 * sequence.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public sealed class RemovePreviewsFromItemParams
  {
    public IBaseItem Item { get; private set; }

    public IEnumerable<IImagePreview> Previews { get; private set; }

    public RemovePreviewsFromItemOptions Options { get; private set; }

    public RemovePreviewsFromItemParams(IBaseItem item, IImagePreview preview, RemovePreviewsFromItemOptions options)
      : this(item, new IImagePreview[] { preview }, options) { }

    public RemovePreviewsFromItemParams(IBaseItem item, IEnumerable<IImagePreview> previews, RemovePreviewsFromItemOptions options)
    {
      this.Item = item;
      this.Previews = previews;
      this.Options = options;
    }
  }
}
