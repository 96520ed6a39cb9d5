using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// A shared workspace's users (connections) window content over TeamworkUsersManagementViewModel,
    /// which TeamworkManagementPresenterService sets as its DataContext: each row renames or
    /// deletes its user or changes its write access, which Save writes.
    /// </summary>
    public partial class TeamworkUsersManagementView : UserControl
    {
        public TeamworkUsersManagementView()
        {
            InitializeComponent();
        }
    }
}
