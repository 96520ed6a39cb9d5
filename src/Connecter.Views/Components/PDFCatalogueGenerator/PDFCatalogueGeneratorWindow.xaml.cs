/*
 * Code-behind for a catalogue export dialog: on load it focuses the catalogue name text box with
 * all its text selected and hooks the Export button and the show-name check box, and on close it
 * unhooks both and disposes a BaseViewModel DataContext. Clicking Export closes the window, and
 * checking the box returns focus to the name with its text selected.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Components.PDFCatalogueGenerator
{
    public partial class PDFCatalogueGeneratorWindow
    {
        public PDFCatalogueGeneratorWindow()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));
            Loaded += OnLoaded;
            // Only when ThrowShadow is false; the NonAeroInitialization override uses 356 by 424
            // instead.
            if (!ThrowShadow)
            {
                Width = 336;
                Height = 404;
            }
            InitializeComponent();
        }

        protected override void NonAeroInitialization()
        {
            Width = 356;
            Height = 424;
            base.NonAeroInitialization();
        }

        private void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            catalogueNameTextBox.Focus();
            catalogueNameTextBox.Select(0, catalogueNameTextBox.Text.Length);
            // Subscribed here and removed in OnClosed, so the handlers stay attached only while
            // the window is loaded and open.
            ExportBtn.Click += OnExportBtnClickEventHandler;
            ShowCatalogNameChkBox.Checked += OnShowCatalogNameChkBoxCheckedEventHandler;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ExportBtn.Click -= OnExportBtnClickEventHandler;
            ShowCatalogNameChkBox.Checked -= OnShowCatalogNameChkBoxCheckedEventHandler;
            var viewModel = DataContext as BaseViewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Any left-button press that reaches this override starts a drag move of the whole
            // window.
            DragMove();
        }

        private void OnExportBtnClickEventHandler(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnShowCatalogNameChkBoxCheckedEventHandler(object sender, RoutedEventArgs e)
        {
            catalogueNameTextBox.Focus();
            catalogueNameTextBox.Select(0, catalogueNameTextBox.Text.Length);
        }
    }
}
