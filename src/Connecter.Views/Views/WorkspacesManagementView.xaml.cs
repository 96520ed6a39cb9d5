using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The workspaces screen (WorkspacesManagementViewModel): known and hosted workspaces to open,
    /// and the buttons that create or open a workspace.
    /// </summary>
    public partial class WorkspacesManagementView : UserControl
    {
        public WorkspacesManagementView()
        {
            InitializeComponent();
        }
    }
}
