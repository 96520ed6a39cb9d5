namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// A preview that is the item's own file (an image shown as its own preview).
    /// </summary>
    public interface INativeImagePreview : IItemPreview
    {
    }
}
