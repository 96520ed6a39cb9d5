/*
 * Opens the material builder as a window owned by the application's main window, through one
 * shared instance exported under two contracts. Open first calls the base class's
 * CloseIfAlreadyOpened, then builds and sizes the window, passes it to OnToolOpened and finally
 * hands it the parameters.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Components.MaterialBuilder
{
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(IMaterialBuilderPresenterService))]

    [PartCreationPolicy(CreationPolicy.Shared)]
    class MaterialBuilderPresenterService : 
            PreviewToolPresenterServiceBase<IMaterialBuilderPresenterService>,
            IMaterialBuilderPresenterService
    {
        [ImportingConstructor]
        public MaterialBuilderPresenterService(Services.IDispatcherService dispatcher) :
            base(dispatcher)
        {
        }

        public void Open(OpenMaterialBuilderParams prms)
        {
            CloseIfAlreadyOpened();

            var view = CreateWindow();

            view.Open(prms);
        }

        MaterialBuilderWindow CreateWindow()
        {
            var mainWindow = Application.Current.MainWindow;

            var view = new MaterialBuilderWindow
            {
                Owner = mainWindow
            };

            // InitDimensions runs before OnToolOpened, so the window is already sized when the
            // base class receives it.
            view.InitDimensions();
            OnToolOpened(view);

            return view;
        }
    }
}
