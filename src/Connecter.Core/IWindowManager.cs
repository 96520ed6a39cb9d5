/*
 * Gives access to the application's main WPF Window.
 */
using System.Windows;

namespace Connecter
{
    public interface IWindowManager
    {
        Window MainWindow { get; }
    }
}
