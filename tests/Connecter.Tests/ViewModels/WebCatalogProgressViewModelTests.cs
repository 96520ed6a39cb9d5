using System.Threading.Tasks;
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.ViewModels.WebCatalogsEventsDispatcher;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The web catalog window's view model over IWebCatalogsService: while another computer
    /// syncs the catalog, it shows that syncer and hands the sync over to this instance.
    /// </summary>
    public class WebCatalogProgressViewModelTests
    {
        [Fact]
        public void Another_computers_sync_is_shown_and_this_instance_can_take_it_over()
        {
            var anna = new SyncerInfo("anna-pc", "anna", "ANNA-PC");
            var progress = new Mock<IWebCatalogsSyncProgress>();
            progress.Setup(p => p.CurrentSyncer).Returns(anna);
            var service = new Mock<IWebCatalogsService>();
            service.Setup(s => s.ServiceState).Returns(ServiceState.Available);
            service.Setup(s => s.GetProgressAsync()).Returns(Task.FromResult(
                GetWebCatalogSyncProgressResult.WithProgress(progress.Object, false, new DedicatedSyncerInfo("anna-pc"))));
            service.Setup(s => s.SwithToThisInstanceAsync()).Returns(Task.FromResult(0));

            var viewModel = new WebCatalogProgressViewModel(service.Object);
            try
            {
                Assert.Equal(WebCatalogProgressViewModelState.ShowingStatus, viewModel.State);
                Assert.Equal("anna", viewModel.Syncer.Username);
                Assert.True(viewModel.Syncer.IsActive);
                Assert.False(viewModel.StartSyncCommand.CanExecute(null));

                viewModel.SwitchToThisInstanceCommand.Execute(null);

                service.Verify(s => s.SwithToThisInstanceAsync(), Times.Once());
            }
            finally
            {
                viewModel.Dispose();
            }
        }
    }
}
