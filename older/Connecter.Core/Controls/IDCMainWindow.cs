using System.Windows.Documents;

namespace Connecter.Controls
{
	// Only visual tree friendly element which are needed
	public interface IDCMainWindow
    {
		/// <summary>
		/// Exposes only the adorner layer of the main window.
		/// </summary>
		AdornerLayer GetAdornerLayer();
    }
}
