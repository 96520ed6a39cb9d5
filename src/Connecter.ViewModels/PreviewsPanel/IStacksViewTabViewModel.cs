namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel listing the items of a selected stack. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IStacksViewTabViewModel
    {
    }
}
