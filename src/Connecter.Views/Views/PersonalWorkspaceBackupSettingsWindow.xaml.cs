using System;
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Settings of the personal workspace backup, through the view model exported as
    /// "PersonalWorkspaceBackupViewModel"; WindowBase tells it when the window opens and closes it
    /// on its close request.
    /// </summary>
    public partial class PersonalWorkspaceBackupSettingsWindow : WindowBase
    {
        public PersonalWorkspaceBackupSettingsWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
