using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;

namespace Connecter.Controls
{
    /// <summary>
    /// Base of the message dialog view: the message, its kind and icon, the buttons the options
    /// ask for (Yes/OK, No, Cancel) with their captions, and an optional flag checkbox ("Don't
    /// show again"). A button click ends the dialog: Yes and No leave their choice and the flag
    /// in <see cref="Result"/> and close with DialogResult true; Cancel closes with DialogResult
    /// false. Escape presses the button <see cref="EscapeButtonTarget"/> names.
    /// </summary>
    public class MessageDialog : ChromelessWindow
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(MessageDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.Register("MessageType", typeof(MessageDialogType), typeof(MessageDialog), new PropertyMetadata(MessageDialogType.Information, OnIconPropertyChanged));

        public static readonly DependencyProperty CustomIconIDProperty =
            DependencyProperty.Register("CustomIconID", typeof(string), typeof(MessageDialog), new PropertyMetadata(null, OnIconPropertyChanged));

        public static readonly DependencyProperty UseCustomIconProperty =
            DependencyProperty.Register("UseCustomIcon", typeof(bool), typeof(MessageDialog), new PropertyMetadata(false, OnIconPropertyChanged));

        private static readonly DependencyPropertyKey IconGeometryPropertyKey =
            DependencyProperty.RegisterReadOnly("IconGeometry", typeof(Geometry), typeof(MessageDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty IconGeometryProperty = IconGeometryPropertyKey.DependencyProperty;

        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(MessageDialogButtonOption), typeof(MessageDialog), new PropertyMetadata(MessageDialogButtonOption.OK, OnButtonsPropertyChanged));

        public static readonly DependencyProperty EscapeButtonTargetProperty =
            DependencyProperty.Register("EscapeButtonTarget", typeof(EscapeButtonTarget), typeof(MessageDialog), new PropertyMetadata(EscapeButtonTarget.Default));

        public static readonly DependencyProperty YesButtonCaptionProperty =
            DependencyProperty.Register("YesButtonCaption", typeof(string), typeof(MessageDialog), new PropertyMetadata(null, OnButtonsPropertyChanged));

        public static readonly DependencyProperty NoButtonCaptionProperty =
            DependencyProperty.Register("NoButtonCaption", typeof(string), typeof(MessageDialog), new PropertyMetadata("No"));

        public static readonly DependencyProperty CancelButtonCaptionProperty =
            DependencyProperty.Register("CancelButtonCaption", typeof(string), typeof(MessageDialog), new PropertyMetadata("Cancel"));

        private static readonly DependencyPropertyKey YesButtonTextPropertyKey =
            DependencyProperty.RegisterReadOnly("YesButtonText", typeof(string), typeof(MessageDialog), new PropertyMetadata("OK"));

        public static readonly DependencyProperty YesButtonTextProperty = YesButtonTextPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsNoButtonVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsNoButtonVisible", typeof(bool), typeof(MessageDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty IsNoButtonVisibleProperty = IsNoButtonVisiblePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsCancelButtonVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsCancelButtonVisible", typeof(bool), typeof(MessageDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty IsCancelButtonVisibleProperty = IsCancelButtonVisiblePropertyKey.DependencyProperty;

        public static readonly DependencyProperty FlagOptionsProperty =
            DependencyProperty.Register("FlagOptions", typeof(MessageDialogFlagOptions), typeof(MessageDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty FlagProperty =
            DependencyProperty.Register("Flag", typeof(bool), typeof(MessageDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty FlagAlignmentProperty =
            DependencyProperty.Register("FlagAlignment", typeof(HorizontalAlignment), typeof(MessageDialog), new PropertyMetadata(HorizontalAlignment.Left));

        private readonly DelegateCommand mYesCommand;
        private readonly DelegateCommand mNoCommand;
        private readonly DelegateCommand mCancelCommand;

        public MessageDialog()
        {
            Result = MessageDialogResult.None;
            mYesCommand = new DelegateCommand(() => Choose(MessageDialogUserChoice.Yes));
            mNoCommand = new DelegateCommand(() => Choose(MessageDialogUserChoice.No));
            mCancelCommand = new DelegateCommand(() => Choose(MessageDialogUserChoice.Cancel));
            UpdateButtons();
            UpdateIcon();
        }

        public MessageDialogResult Result { get; private set; }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public MessageDialogType MessageType
        {
            get { return (MessageDialogType)GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        public string CustomIconID
        {
            get { return (string)GetValue(CustomIconIDProperty); }
            set { SetValue(CustomIconIDProperty, value); }
        }

        public bool UseCustomIcon
        {
            get { return (bool)GetValue(UseCustomIconProperty); }
            set { SetValue(UseCustomIconProperty, value); }
        }

        /// <summary>
        /// The icon of the message kind, or the custom icon when one is used; null when the
        /// application resources have no geometry under that key.
        /// </summary>
        public Geometry IconGeometry
        {
            get { return (Geometry)GetValue(IconGeometryProperty); }
        }

        public MessageDialogButtonOption Options
        {
            get { return (MessageDialogButtonOption)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public EscapeButtonTarget EscapeButtonTarget
        {
            get { return (EscapeButtonTarget)GetValue(EscapeButtonTargetProperty); }
            set { SetValue(EscapeButtonTargetProperty, value); }
        }

        public string YesButtonCaption
        {
            get { return (string)GetValue(YesButtonCaptionProperty); }
            set { SetValue(YesButtonCaptionProperty, value); }
        }

        public string NoButtonCaption
        {
            get { return (string)GetValue(NoButtonCaptionProperty); }
            set { SetValue(NoButtonCaptionProperty, value); }
        }

        public string CancelButtonCaption
        {
            get { return (string)GetValue(CancelButtonCaptionProperty); }
            set { SetValue(CancelButtonCaptionProperty, value); }
        }

        /// <summary>
        /// The caption shown on the first button: "OK" for the OK options unless a caption other
        /// than the options' default "Yes" was given.
        /// </summary>
        public string YesButtonText
        {
            get { return (string)GetValue(YesButtonTextProperty); }
        }

        public bool IsNoButtonVisible
        {
            get { return (bool)GetValue(IsNoButtonVisibleProperty); }
        }

        public bool IsCancelButtonVisible
        {
            get { return (bool)GetValue(IsCancelButtonVisibleProperty); }
        }

        public MessageDialogFlagOptions FlagOptions
        {
            get { return (MessageDialogFlagOptions)GetValue(FlagOptionsProperty); }
            set { SetValue(FlagOptionsProperty, value); }
        }

        public bool Flag
        {
            get { return (bool)GetValue(FlagProperty); }
            set { SetValue(FlagProperty, value); }
        }

        public HorizontalAlignment FlagAlignment
        {
            get { return (HorizontalAlignment)GetValue(FlagAlignmentProperty); }
            set { SetValue(FlagAlignmentProperty, value); }
        }

        public ICommand YesCommand
        {
            get { return mYesCommand; }
        }

        public ICommand NoCommand
        {
            get { return mNoCommand; }
        }

        public ICommand CancelCommand
        {
            get { return mCancelCommand; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.Key != Key.Escape)
            {
                return;
            }

            Choose(GetEscapeChoice());
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The chromeless dialog moves by dragging any part that does not handle the press.
            DragMove();
        }

        /// <summary>
        /// The named target; by default the last button shown (Cancel, else No, else Yes/OK).
        /// </summary>
        private MessageDialogUserChoice GetEscapeChoice()
        {
            switch (EscapeButtonTarget)
            {
                case EscapeButtonTarget.YesButton:
                    return MessageDialogUserChoice.Yes;
                case EscapeButtonTarget.NoButton:
                    return MessageDialogUserChoice.No;
                case EscapeButtonTarget.CancelButton:
                    return MessageDialogUserChoice.Cancel;
            }

            if (IsCancelButtonVisible)
            {
                return MessageDialogUserChoice.Cancel;
            }
            return IsNoButtonVisible ? MessageDialogUserChoice.No : MessageDialogUserChoice.Yes;
        }

        private void Choose(MessageDialogUserChoice choice)
        {
            Result = new MessageDialogResult(choice, Flag);
            // The presenter reads a false DialogResult as Cancel and otherwise takes Result.
            DialogResult = choice != MessageDialogUserChoice.Cancel;
        }

        private void UpdateButtons()
        {
            var options = Options;
            bool isOkOptions = options == MessageDialogButtonOption.OK || options == MessageDialogButtonOption.OKCancel;
            string caption = YesButtonCaption;
            string yesText = string.IsNullOrEmpty(caption) || (isOkOptions && caption == "Yes")
                ? (isOkOptions ? "OK" : "Yes")
                : caption;

            SetValue(YesButtonTextPropertyKey, yesText);
            SetValue(IsNoButtonVisiblePropertyKey, options == MessageDialogButtonOption.YesNo || options == MessageDialogButtonOption.YesNoCancel);
            SetValue(IsCancelButtonVisiblePropertyKey, options == MessageDialogButtonOption.OKCancel || options == MessageDialogButtonOption.YesNoCancel);
        }

        private void UpdateIcon()
        {
            string iconID = UseCustomIcon ? CustomIconID : GetMessageTypeIconID(MessageType);
            var geometry = string.IsNullOrEmpty(iconID) || Application.Current == null
                ? null
                : Application.Current.TryFindResource(iconID) as Geometry;
            SetValue(IconGeometryPropertyKey, geometry);
        }

        private static string GetMessageTypeIconID(MessageDialogType messageType)
        {
            switch (messageType)
            {
                case MessageDialogType.Question:
                    return "QuestionIconGeometry";
                case MessageDialogType.Warning:
                    return "WarningIconGeometry";
                case MessageDialogType.Error:
                    return "ErrorIconGeometry";
            }
            return "InfoIconGeometry";
        }

        private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MessageDialog)d).UpdateIcon();
        }

        private static void OnButtonsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MessageDialog)d).UpdateButtons();
        }
    }
}
