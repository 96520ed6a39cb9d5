using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
  internal class ChangeImagePreviewPositionActionParams
  {
    public BaseItem Item { get; private set; }
    public CustomImagePreview Preview { get; private set; }
    public int NewPosition { get; private set; }

    public ChangeImagePreviewPositionActionParams(IBaseItem item, CustomImagePreview preview, int newPosition)
    {
      // The cast throws InvalidCastException if the item is not a BaseItem.
      Item = (BaseItem) item;
      Preview = preview;
      NewPosition = newPosition;
    }
  }
}
