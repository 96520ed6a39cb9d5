using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Shows the studio templates window as a dialog for the templates given.
    /// </summary>
    [Export(typeof(IManageStudioTemplatesPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ManageStudioTemplatesPresenterService : DispatcherObjectBase<IManageStudioTemplatesPresenterService>, IManageStudioTemplatesPresenterService
    {
        [ImportingConstructor]
        public ManageStudioTemplatesPresenterService(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        public void Show(IEnumerable<IRenderWithStudioTemplate> templates)
        {
            var view = new ManageStudioTemplatesWindow(templates)
            {
                Owner = Application.Current.MainWindow
            };

            view.ShowDialog();
        }
    }
}
