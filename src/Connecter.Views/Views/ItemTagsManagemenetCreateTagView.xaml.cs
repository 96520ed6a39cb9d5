/*
 * Code-behind for the create-tag view. It keeps a typed reference to the view model from the
 * DataContext and forwards key presses to it. It also moves the caret to the end of the name box
 * on focus and focuses the search box after the view becomes visible. Return in the name field
 * runs the create button's command, and a right-click on a tag opens its row menu.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Connecter.Controls;
using Connecter.ViewModels.ItemTagsManagementComponent;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for ItemTagsManagemenetCreateTagView.xaml
    /// </summary>
    public partial class ItemTagsManagemenetCreateTagView : UserControl
    {
        /// <summary>
        /// This is null whenever the DataContext is not an ICreateNewTagViewModel, and key
        /// forwarding then does nothing.
        /// </summary>
        ICreateNewTagViewModel mViewModel;

        public ItemTagsManagemenetCreateTagView()
        {
            InitializeComponent();

            this.DataContextChanged += OnDataContextChanged;
            this.IsVisibleChanged += OnIsVisibleChangedEventhHandler;
            NewTagNameTextBox.GotFocus += OnNewTagNameTextBoxGotFocusEventHandler;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            mViewModel = this.DataContext as ICreateNewTagViewModel;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (mViewModel != null)
            {
                // Modifiers come from the live keyboard state. For example, Ctrl+Enter reaches the
                // view model as Key.Enter with ModifierKeys.Control.
                mViewModel.OnKeyDown(e.Key, Keyboard.Modifiers);
            }
        }

        void OnNewTagNameTextBoxGotFocusEventHandler(object sender, RoutedEventArgs e)
        {
            if (!StringUtil.IsNullOrEmpty(NewTagNameTextBox.Text))
            {
                // For example, with the text "Travel" the caret goes to index 6, so typing
                // continues after the existing name.
                NewTagNameTextBox.CaretIndex = NewTagNameTextBox.Text.Length;
            }
        }

        async void OnIsVisibleChangedEventhHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible is re-read after the roughly 10 ms wait. If the view was hidden again in
            // the meantime, nothing gets focus.
            await Task.Delay(10);

            if (this.IsVisible)
            {
                SearchBox.Focus();
            }
        }

        void OnNameTextBlockKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Return does nothing when no command is bound. When a command is bound, it runs
            // directly with the button's CommandParameter, without calling CanExecute.
            if (e.Key == Key.Return && CrateNewTagButton.Command != null)
            {
                CrateNewTagButton.Command.Execute(CrateNewTagButton.CommandParameter);
            }
        }

        /// <summary>
        /// Opens the tag's own menu (rename, delete, new subtag) on the clicked tag.
        /// </summary>
        void OnTagMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled only when the menu actually opened. Otherwise the
            // right-button-up keeps routing to other handlers.
            if (CommonContextMenu.OpenOnRow((FrameworkElement)sender))
            {
                e.Handled = true;
            }
        }
    }
}
