using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Shows one process's details (written from ProcessManagerWindow, which opens one for each
    /// details request with the requested view model).
    /// </summary>
    public partial class ProcessDetailsWindow : ChromelessWindow
    {
        public ProcessDetailsWindow(IProcessDetailsViewModel viewModel)
        {
            DataContext = viewModel;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));
            InitializeComponent();
        }

        void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
