using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Controls;
using Connecter.Views;

namespace Connecter.Services.SettingsDialog
{
    /// <summary>
    /// Shows the options' settings object as editable attributes. OK first checks that every
    /// required attribute has a value (telling the user which do not) and then closes with
    /// DialogResult true; the edits reach the settings object only through
    /// <see cref="UpdateSettings"/>, which the presenter calls after OK.
    /// </summary>
    public partial class SettingsDialogWindow : ChromelessWindow
    {
        private readonly IMessageDialog mMessageDialog;

        public SettingsDialogWindow(IMessageDialog messageDialog, SettingsDialogOptions options)
        {
            mMessageDialog = messageDialog;
            Options = options;
            IconGeometry = options.IconID.IsNullOrNone() ? null : Application.Current.TryFindResource((string)options.IconID) as Geometry;
            OKButtonCaption = string.IsNullOrEmpty(options.OKButtonCaption) ? "OK" : options.OKButtonCaption;
            CancelButtonCaption = string.IsNullOrEmpty(options.CancelButtonCaption) ? "Cancel" : options.CancelButtonCaption;

            InitializeComponent();

            Title = options.Title;
            if (options.WindowWidth.HasValue)
            {
                Width = options.WindowWidth.Value;
            }
            if (options.WindowHeight.HasValue)
            {
                Height = options.WindowHeight.Value;
            }

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => Close()));
        }

        public SettingsDialogOptions Options { get; private set; }

        public Geometry IconGeometry { get; private set; }

        public string OKButtonCaption { get; private set; }

        public string CancelButtonCaption { get; private set; }

        /// <summary>
        /// Writes the values edited in the dialog into the options' settings object.
        /// </summary>
        public void UpdateSettings()
        {
            SettingsControl.UpdateValues();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void OnOKButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            // Enter runs OK with the focus still in an editor, which writes its value only when it
            // loses the focus: taking the focus writes it before the values are read.
            ((UIElement)sender).Focus();

            var check = SettingsControl.CheckRequiredAttributes();
            if (check.HasRequiredAttributesWithoutValues)
            {
                mMessageDialog.ShowError("Please fill in: " + string.Join(", ", check.AttributeDisplayNames.ToArray()));
                return;
            }

            DialogResult = true;
        }

        private void OnCancelButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
