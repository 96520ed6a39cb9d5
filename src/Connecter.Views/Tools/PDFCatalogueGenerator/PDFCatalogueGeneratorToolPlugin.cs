/*
 * Exposes the catalogue export dialog as a MEF tool plugin; Availability is read live from the
 * imported ICanRunPdfGeneratorTool, and Run opens a fresh dialog modally over the application's
 * main window.
 */
using System.ComponentModel.Composition;
using Connecter.Components.PDFCatalogueGenerator;
using Connecter.Extensibility;
using Connecter.UI;
using Connecter.ViewModels;

namespace Connecter.Tools.PDFCatalogueGenerator
{
    [Export(typeof (IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class PDFCatalogueGeneratorToolPlugin : ToolPluginBase
    {
        private const string ToolName = "Export catalog";
        private readonly ICanRunPdfGeneratorTool mCanRunPdfGeneratorTool;

        public override PluginAvailability Availability
        {
            get { return mCanRunPdfGeneratorTool.CanRun ? PluginAvailability.Enabled : PluginAvailability.Disabled; }
            // The setter discards values, so the Disabled passed to the base constructor never
            // overrides the CanRun check.
            protected set { }
        }

        [ImportingConstructor]
        public PDFCatalogueGeneratorToolPlugin(ICanRunPdfGeneratorTool canRunPdfGeneratorTool)
            : base(ToolName, PluginAvailability.Disabled, ToolPluginGroups.Group2, 50)
        {
            mCanRunPdfGeneratorTool = canRunPdfGeneratorTool;
        }

        public override void Run()
        {
            var window = new PDFCatalogueGeneratorWindow();
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow != null)
            {
                window.Owner = mainWindow;
            }
            // Blocks until the dialog closes; each Run builds a new window, since the dialog
            // disposes its view model when closed.
            window.ShowDialog();
        }
    }
}
