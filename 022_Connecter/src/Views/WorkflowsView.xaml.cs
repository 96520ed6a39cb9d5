namespace Connecter.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WorkflowsView.xaml
    /// </summary>
    public partial class WorkflowsView : UserControl
    {
        public WorkflowsView()
        {
            // Loads the markup of WorkflowsView.xaml; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
