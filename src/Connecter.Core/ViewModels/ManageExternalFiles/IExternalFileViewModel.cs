/*
 * Settable selection, view-loaded and file-name hover flags for one external-file entry.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
	public interface IExternalFileViewModel
	{
    bool          IsSelected        { get; set; }
    bool          IsViewLoaded      { get; set; }
    bool          IsMouseOverFileName { get; set; }
	}
}
