using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.ProcessManager;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.ViewModels;
using Connecter.ViewModels.ProcessManager;
using Moq;
using sybelio;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The process manager: its Tools entry opens the window, the window lists the registered
    /// background processes and stops following the manager once the window disposes its view
    /// model, and a row asks the window to show its process's errors.
    /// </summary>
    public class ProcessManagerViewModelTests
    {
        private static ProcessManagerViewModel ViewModel(Mock<IBackgroundProcessesManager> manager)
        {
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.BeginInvoke(It.IsAny<Action>())).Callback((Action a) => a());
            return new ProcessManagerViewModel(manager.Object, dispatcher.Object, new Mock<IMessageDialog>().Object);
        }

        [Fact]
        public void The_tools_entry_Process_Manager_shows_the_process_manager_window()
        {
            var presenter = new Mock<IProcessManagerPresenterService>();
            var container = new CompositionContainer(new TypeCatalog(typeof(ProcessManagerToolPlugin)));
            container.ComposeExportedValue(presenter.Object);

            var tool = Assert.Single(container.GetExportedValues<IToolPlugin>());
            tool.Run();

            Assert.Equal("Process Manager", tool.DisplayName);
            presenter.Verify(p => p.Show(), Times.Once());
        }

        [Fact]
        public void ARegisteredProcessIsListedUntilTheViewModelIsDisposed()
        {
            var manager = new Mock<IBackgroundProcessesManager>();
            manager.Setup(m => m.Processes).Returns(new IBackgroundProcess[0]);
            var backup = new Mock<IBackgroundProcess>();
            backup.Setup(p => p.Name).Returns("Workspace backup");

            var viewModel = ViewModel(manager);
            manager.Raise(m => m.ProcessRegistered += null, manager.Object, new SingleValueEventArgs<IBackgroundProcess>(backup.Object));

            Assert.Equal(new[] { "Workspace backup" }, viewModel.Processes.Select(p => p.Name));

            viewModel.Dispose();
            manager.Raise(m => m.ProcessUnregistered += null, manager.Object, new SingleValueEventArgs<IBackgroundProcess>(backup.Object));

            Assert.Single(viewModel.Processes);
        }

        [Fact]
        public void A_rows_errors_command_asks_the_window_to_show_that_processs_errors()
        {
            var backup = new Mock<IBackgroundProcess>();
            backup.Setup(p => p.Name).Returns("Workspace backup");
            var errors = ImmutableList.Create(ProcessActivity.Now("Disk full"));
            var history = ImmutableList.Create(ProcessActivity.Now("Started"));
            backup.Setup(p => p.GetProgressAsync()).Returns(Task.FromResult(
                new BackgroundProcessProgress("Workspace backup", "Failed", BackgroundProcessStatus.Errored, errors, history)));
            var manager = new Mock<IBackgroundProcessesManager>();
            manager.Setup(m => m.Processes).Returns(new[] { backup.Object });
            var viewModel = ViewModel(manager);
            IProcessActivityHistoryViewModel shown = null;
            viewModel.ShowProcessErrorsRequest.Raised += (s, e) => shown = e.Value;

            viewModel.Processes.Single().ShowErrorsCommand.Execute(null);

            var activities = Assert.IsType<ProcessActivityHistoryViewModel>(shown).ActivityHistory;
            Assert.EndsWith(": Disk full", Assert.Single(activities).Message);
        }
    }
}
