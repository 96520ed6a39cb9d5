namespace Connecter.Views
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Interactivity;
    using Connecter.Interactivity;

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

        /// <summary>
        /// Every status row becomes a drop target for its view model (a WorkflowStatusViewModel):
        /// assets dragged from the gallery onto a status get that status. The drop commands are
        /// followed through the row, so they follow a DataContext change.
        /// </summary>
        private void OnStatusLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var behaviors = Interaction.GetBehaviors(element);
            if (behaviors.OfType<DragDropBehavior>().Any())
                return;

            var dropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(element);

            behaviors.Add(new DragDropBehavior { DropTargetAdvisor = dropTargetAdvisor });
        }
    }
}
