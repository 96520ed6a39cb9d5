using System.ComponentModel.Composition;
using System.Windows;
using Connecter.ViewModels;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Shows the hosted teamwork log-in window as a dialog and returns what the user chose in it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHostedTeamworkLogInPresenterService))]
    class HostedTeamworkLogInPresenterService : IHostedTeamworkLogInPresenterService
    {
        readonly IDispatcherService mDispatcher;

        [ImportingConstructor]
        public HostedTeamworkLogInPresenterService(IDispatcherService dispatcher)
        {
            mDispatcher = dispatcher;
        }

        public HostedTeamworkLogInWindowResult Show()
        {
            HostedTeamworkLogInWindowResult result = null;

            mDispatcher.Invoke(() =>
            {
                var view = new HostedTeamworkLogInWindow
                {
                    Owner = Application.Current.MainWindow
                };
                view.ShowDialog();

                // A window closed without choosing a log-in leaves the view model at None, which
                // is also what a new result means (cancelled).
                result = new HostedTeamworkLogInWindowResult();
                var viewModel = view.DataContext as IHostedTeamworkLogInViewModel;
                if (viewModel != null)
                {
                    result.AuthenticationType = viewModel.AuthenticationType;
                    if (viewModel.AuthenticationType == UserAuthenticationType.UserCredentials)
                    {
                        result.Email = viewModel.Email;
                        result.Password = viewModel.Password;
                    }
                }
            });

            return result;
        }
    }
}
