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
        /// Strips opens the main window. The other listed modes open the details window in that
        /// mode, and any other value opens nothing. ShowDialog blocks until the window closes.
        /// </summary>
        public void Show(AutoAssignPreviewsDetailsWindowMode mode) {
            Window w;
            switch (mode) {
                case AutoAssignPreviewsDetailsWindowMode.Strips: w = CreateAutoAssignPreviewsMainWindow(); break;
                case AutoAssignPreviewsDetailsWindowMode.Lines: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Lines); break;
                case AutoAssignPreviewsDetailsWindowMode.Vessels: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Vessels); break;
                case AutoAssignPreviewsDetailsWindowMode.VesselsAdapters: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.VesselsAdapters); break;
                case AutoAssignPreviewsDetailsWindowMode.Adapters: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Adapters); break;
                case AutoAssignPreviewsDetailsWindowMode.Components: w = CreateAutoAssignPreviewsDetailsWindow(AutoAssignPreviewsDetailsWindowMode.Components); break;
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
