using Connecter.Extensibility;
using Connecter.Views;
using Connecter.Views.Tools;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Components.AutoAssignPreviews {
    /// <summary>
    /// Shared part: one instance per container serves every importer.
    /// </summary>
    [Export(typeof(IAutoAssignPreviewsPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AutoAssignPreviewsPresenterService : IAutoAssignPreviewsPresenterService {

        /// <summary>
        /// Main opens the main window. The other listed modes open the details window in that
        /// mode, and any other value opens nothing. ShowDialog blocks until the window closes.
        /// </summary>
        public void Show(AutoAssignPreviewsDetailsWindowMode mode) {
            Window w;
            switch (mode) {
                case AutoAssignPreviewsDetailsWindowMode.Main: w = CreateAutoAssignPreviewsMainWindow(); break;
                case AutoAssignPreviewsDetailsWindowMode.ImageFiles: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.ImageFiles); break;
                case AutoAssignPreviewsDetailsWindowMode.ModelFiles: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.ModelFiles); break;
                case AutoAssignPreviewsDetailsWindowMode.Folders: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Folders); break;
                case AutoAssignPreviewsDetailsWindowMode.Previews: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Previews); break;
                case AutoAssignPreviewsDetailsWindowMode.Processing: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Processing); break;
                default: w = null; break;
            }
            w?.ShowDialog();
        }

        private Window CreateAutoAssignPreviewsMainWindow() {
            // With the main window as owner, the dialog stays above it and minimizes with it.
            return new AutoAssignPreviewsMainWindow() { Owner = Application.Current.MainWindow };
        }

        private Window CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode mode) {
            return new AutoAssignPreviewsDetailsWindow(mode) { Owner = Application.Current.MainWindow };
        }
    }
}
