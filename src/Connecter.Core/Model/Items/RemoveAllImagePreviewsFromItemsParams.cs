/*
 * Carries the items whose image previews are all to be removed, with an optional message, dialog
 * type and options; Options starts as None and the others may be set later.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public sealed class RemoveAllImagePreviewsFromItemsParams
  {
    public IEnumerable<IBaseItem> Items { get; private set; }

    public string Message { get; set; }
    public MessageDialogType DialogType { get; set; }
    public RemovePreviewsFromItemOptions Options { get; set; }

    public RemoveAllImagePreviewsFromItemsParams(IEnumerable<IBaseItem> items)
    {
      this.Items = items;
      this.Options = RemovePreviewsFromItemOptions.None;
    }
  }
}
