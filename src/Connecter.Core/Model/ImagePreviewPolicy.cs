/*
 * Holds two fixed flags that say whether an image preview may be removed or moved within its list.
 */
namespace Connecter.Model
{
    public sealed class ImagePreviewPolicy
    {
        public bool CanBeRemoved { get; private set; }

        public bool CanBeReordered { get; private set; }

        public ImagePreviewPolicy(bool canBeRemoved, bool canBeReordered)
        {
            CanBeRemoved = canBeRemoved;
            CanBeReordered = canBeReordered;
        }
    }
}
