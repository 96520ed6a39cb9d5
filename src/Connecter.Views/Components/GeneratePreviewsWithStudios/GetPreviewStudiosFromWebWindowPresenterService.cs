using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Shows the window listing the preview studios to download, as a dialog.
    /// </summary>
    [Export(typeof(IGetPreviewStudiosFromWebWindowPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GetPreviewStudiosFromWebWindowPresenterService : DispatcherObjectBase<IGetPreviewStudiosFromWebWindowPresenterService>, IGetPreviewStudiosFromWebWindowPresenterService
    {
        [ImportingConstructor]
        public GetPreviewStudiosFromWebWindowPresenterService(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        public void Show()
        {
            var view = new GetPreviewStudiosFromWebWindow
            {
                Owner = Application.Current.MainWindow
            };

            view.ShowDialog();
        }
    }
}
