/*
 * Exports one shared IWindowManager whose MainWindow is the imported IDCMainWindow viewed as a
 * Window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Controls;

namespace Connecter
{
    [Export(typeof(IWindowManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowManager : IWindowManager
    {
        public Window MainWindow { get; private set; }

        [ImportingConstructor]
        public WindowManager(IDCMainWindow dcMainWindow)
        {
            // Gives null, not an exception, if the import isn't a Window.
            MainWindow = dcMainWindow as Window;
        }
    }
}
