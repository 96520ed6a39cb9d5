/*
 * Shows version variants through the dialog presenter base. Show passes the options to the base's
 * ShowWithWindow, and the CreateWindow override builds a VersionVariantsWindow from those same
 * options.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.Services;

namespace Connecter.Views
{
    [Export(typeof(IVersionVariantsPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VersionVariantsPresenterService : DialogPresenterServiceBase<IVersionVariantsPresenterService, ShowVersionVariantsOptions>, IVersionVariantsPresenterService
    {
        [ImportingConstructor]
        public VersionVariantsPresenterService(IDispatcherService dispatcherService) : base(dispatcherService)
        {
        }

        public void Show(ShowVersionVariantsOptions options)
        {
            ShowWithWindow(options);
        }

        protected override Window CreateWindow(ShowVersionVariantsOptions options)
        {
            return new VersionVariantsWindow(options);
        }
    }
}
