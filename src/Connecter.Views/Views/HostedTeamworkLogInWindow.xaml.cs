using System.Windows;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The hosted teamwork log-in window over <see cref="HostedTeamworkLogInViewModel"/>; the view
    /// model closes it when a log-in is chosen, Cancel closes it with the view model's None.
    /// </summary>
    public partial class HostedTeamworkLogInWindow
    {
        public HostedTeamworkLogInWindow()
        {
            InitializeComponent();
        }

        private void OnPasswordChangedEventHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as HostedTeamworkLogInViewModel;
            if (viewModel != null)
                viewModel.Password = PasswordBox.Password;
        }
    }
}
