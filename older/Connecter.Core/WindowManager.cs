/*
 * Exposes the composed main window as a WPF Window for other parts. The as cast leaves MainWindow
 * null, rather than throwing, when the imported IDCMainWindow is not a Window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Controls;
using Connecter.Messaging;
using sybelio.ComponentModel;

namespace Connecter
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWindowManager))]
    public class WindowManager : IWindowManager
    {
        #region public properties

        public Window MainWindow { get; private set; }

        #endregion

        #region constructor

        [ImportingConstructor]
        public WindowManager(IDCMainWindow dcMainWindow)
        {
            MainWindow = dcMainWindow as Window;
        }

        #endregion
    }
}
