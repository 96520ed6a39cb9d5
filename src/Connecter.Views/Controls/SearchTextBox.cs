using System;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls
{
    /// <summary>
    /// Text box for a search: Return starts the search (raises <see cref="SearchStarted"/> and
    /// runs <see cref="SearchCommand"/> with the text), Escape clears the text.
    /// </summary>
    public class SearchTextBox : WatermarkTextBox
    {
        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchTextBox), new PropertyMetadata(null));

        public event EventHandler SearchStarted;

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                StartSearch();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape && !string.IsNullOrEmpty(Text))
            {
                Clear();
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        private void StartSearch()
        {
            SearchStarted?.Invoke(this, EventArgs.Empty);

            var command = SearchCommand;
            if (command != null && command.CanExecute(Text))
            {
                command.Execute(Text);
            }
        }
    }
}
