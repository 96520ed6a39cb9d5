namespace Connecter.ViewModels
{
    /// <summary>
    /// A row of a list or grid (versions, variants, studios); its view tells when it is loaded,
    /// and the row's content is read then.
    /// </summary>
    public interface IVirtualizedDataGridRowViewModel
    {
        bool IsViewLoaded { get; set; }
    }
}
