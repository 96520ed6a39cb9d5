using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Shows the previews-with-studios window as a dialog for the items given; the formats it
    /// supports are those the generation manager has a generator for.
    /// </summary>
    [Export(typeof(IItemPreviewWithStudiosGenerationPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemPreviewWithStudiosGenerationPresenterService : DispatcherObjectBase<IItemPreviewWithStudiosGenerationPresenterService>, IItemPreviewWithStudiosGenerationPresenterService
    {
        private readonly IItemPreviewWithStudioGenerationManager mManager;

        [ImportingConstructor]
        public ItemPreviewWithStudiosGenerationPresenterService(IDispatcherService dispatcher, IItemPreviewWithStudioGenerationManager manager) : base(dispatcher)
        {
            mManager = manager;
        }

        public bool SupportsFormat(FileExtension format)
        {
            return mManager.SupportsFormat(format);
        }

        public Task ShowAsync(IEnumerable<IBaseItem> items)
        {
            return this.SendWorkAsync(() =>
            {
                var view = new PreviewWithStudioGenerationWindow(items)
                {
                    Owner = Application.Current.MainWindow
                };

                view.ShowDialog();
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
