namespace Connecter.ViewModels
{
    /// <summary>
    /// View model for an external file or popup's 'Files' tab.
    /// </summary>
    public interface IExternalFileViewModel
    {
        /// <summary>
        /// Selection state that the view binds to.
        /// </summary>
        bool IsSelected
        {
            get;
            set;
        }
    }
}
