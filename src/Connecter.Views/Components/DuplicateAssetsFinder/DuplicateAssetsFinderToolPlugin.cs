/*
 * Exposes a tool through MEF. Each import gets a new plugin instance, which passes its title and
 * grouping values to the base class. Run opens the duplicate-asset finder window as a modal dialog
 * owned by the application's main window.
 */
using Connecter.Extensibility;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Views;

namespace Connecter.Components.DuplicateAssetsFinder
{
    /// <summary>
    ///     Provides a <see cref="IToolPlugin"/> that finds duplicate assets.
    /// </summary>
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DuplicateAssetsFinderToolPlugin : ToolPluginBase
    {
        /// <summary>
        ///     Principal constructor.
        /// </summary>
        [ImportingConstructor]
        public DuplicateAssetsFinderToolPlugin() : base(Title, PluginAvailability.Enabled, ToolPluginGroups.Group2, 40)
        {   
        }

        private const string Title = "Find Duplicate Assets";

        /// <summary>
        ///     Run the plugin.
        /// </summary>
        public override void Run()
        {
            // With Owner set, the dialog stays above the main window, and ShowDialog returns only
            // after the finder window closes.
            DuplicateAssetsFinderMainWindow window = new DuplicateAssetsFinderMainWindow() { Owner = Application.Current.MainWindow };
            window.ShowDialog();
        }
    }
}
