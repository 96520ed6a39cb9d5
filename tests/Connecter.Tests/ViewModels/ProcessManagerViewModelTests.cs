using System;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.ViewModels.ProcessManager;
using Moq;
using sybelio;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The process manager window lists the registered background processes and stops following
    /// the manager once the window disposes its view model.
    /// </summary>
    public class ProcessManagerViewModelTests
    {
        [Fact]
        public void ARegisteredProcessIsListedUntilTheViewModelIsDisposed()
        {
            var manager = new Mock<IBackgroundProcessesManager>();
            manager.Setup(m => m.Processes).Returns(new IBackgroundProcess[0]);
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.BeginInvoke(It.IsAny<Action>())).Callback((Action a) => a());
            var backup = new Mock<IBackgroundProcess>();
            backup.Setup(p => p.Name).Returns("Workspace backup");

            var viewModel = new ProcessManagerViewModel(manager.Object, dispatcher.Object);
            manager.Raise(m => m.ProcessRegistered += null, manager.Object, new SingleValueEventArgs<IBackgroundProcess>(backup.Object));

            Assert.Equal(new[] { "Workspace backup" }, viewModel.Processes.Select(p => p.Name));

            viewModel.Dispose();
            manager.Raise(m => m.ProcessUnregistered += null, manager.Object, new SingleValueEventArgs<IBackgroundProcess>(backup.Object));

            Assert.Single(viewModel.Processes);
        }
    }
}
