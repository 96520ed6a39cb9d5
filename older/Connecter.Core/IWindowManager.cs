/*
 * Gives access to the application's main WPF Window through one read-only property.
 */
using System.Windows;

namespace Connecter
{
	public interface IWindowManager
    {
	    Window MainWindow { get; }
	}
}
