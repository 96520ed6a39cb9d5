using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using sybelio.Presentation.WPF.Commands;
using Connecter.Controls;
using Connecter.Services;

namespace Connecter.Views
{
    /// <summary>
    /// A dialog with a caption, an icon and one button for each <see cref="IButtonInfo"/>. A click
    /// runs the button's action; it closes the dialog when the dialog or the button says so, and
    /// <see cref="Result"/> then tells that a button closed it. Any other closing leaves
    /// <see cref="MultiButtonDialogResult.ClosedByUser"/>.
    /// </summary>
    public partial class MultiButtonDialogWindow : ChromelessWindow
    {
        private readonly bool mCloseOnButtonClick;

        public MultiButtonDialogWindow(string caption, IconID iconID, bool closeOnButtonClick, IEnumerable<IButtonInfo> buttons)
        {
            mCloseOnButtonClick = closeOnButtonClick;
            Result = MultiButtonDialogResult.ClosedByUser;
            Caption = caption;
            IconGeometry = iconID.IsNullOrNone() ? null : Application.Current.TryFindResource((string)iconID) as Geometry;
            Buttons = buttons.Select(b => new ButtonViewModel(b, new DelegateCommand(() => OnButtonClicked(b)))).ToList();

            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => Close()));
        }

        public MultiButtonDialogResult Result { get; private set; }

        public string Caption { get; private set; }

        public Geometry IconGeometry { get; private set; }

        public IList<ButtonViewModel> Buttons { get; private set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void OnButtonClicked(IButtonInfo button)
        {
            button.Action?.Invoke();

            if (mCloseOnButtonClick || button.CloseOnButtonClick)
            {
                Result = MultiButtonDialogResult.ClosedByButtonClick;
                Close();
            }
        }

        /// <summary>
        /// What a button of the dialog shows and runs.
        /// </summary>
        public class ButtonViewModel
        {
            public ButtonViewModel(IButtonInfo info, ICommand command)
            {
                Caption = info.Caption;
                Command = command;
            }

            public string Caption { get; private set; }

            public ICommand Command { get; private set; }
        }
    }
}
