using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>Contains information about item preview position change (old and new position in the Previews collection of the BaseItem).</summary>
    public class ItemPreviewPositionChange
    {
        /// <summary>Preview that position was changed.</summary>
        public PreviewEntity Preview { get; private set; }
       
        /// <summary>Old position of the preview.</summary>
        public int OldPosition { get; private set; }

        /// <summary>Initializes instance of <see cref="ItemPreviewPositionChange"/> class.</summary>
        /// <param name="preview">Item preview.</param>
        /// <param name="oldPosition">Old position in the Previews collection.</param>
        public ItemPreviewPositionChange(PreviewEntity preview, int oldPosition)
        {
            // Only the old position is carried. The new position is not stored in this object.
            Preview = preview;
            OldPosition = oldPosition;
        }
    }
}
