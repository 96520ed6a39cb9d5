namespace Connecter.ViewModels
{
    /// <summary>
    /// View model of the details of one background process, shown by the process manager.
    /// </summary>
    public interface IProcessDetailsViewModel
    {
    }
}
