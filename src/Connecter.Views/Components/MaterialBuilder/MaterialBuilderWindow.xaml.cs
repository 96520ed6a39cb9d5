/*
 * Shows the material builder as a full-screen window. Open passes the parameters to the
 * DataContext, when it is a full-size viewer view model, before showing the window, and any mouse
 * press closes it.
 */
namespace Connecter.Components.MaterialBuilder
{
    using System.Windows;
    using System.Windows.Input;

    using Controls;
    using ViewModels.MaterialBuilder;

    /// <summary>
    /// Interaction logic for MaterialBuilderWindow.xaml
    /// </summary>
    public partial class MaterialBuilderWindow : FullScreenWindowBase
    {
        public MaterialBuilderWindow()
        {
            InitializeComponent();
        }

        public void Open(OpenMaterialBuilderParams prms)
        {
            var viewer = DataContext as IMaterialBuilderFullSizeViewerViewModel;
            if (viewer != null)
            {
                viewer.Initialize(prms);
            }

            Show();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // The base handler runs first, then any mouse button press closes the window.
            Close();
        }
    }
}
