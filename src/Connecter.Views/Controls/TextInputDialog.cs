using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using Connecter;
using Connecter.Services;

namespace Connecter.Controls
{
    /// <summary>
    /// Represents a custom dialog that is able to get input values as user types.
    /// </summary>
    [TemplatePart(Name = YesButtonPartName, Type = typeof(Button))]
    [TemplatePart(Name = NoButtonPartName, Type = typeof(Button))]
    [TemplatePart(Name = InputBoxPartName, Type = typeof(WatermarkTextBox))]
    [TemplatePart(Name = InputBoxWithInlineFormattingName, Type = typeof(TextBoxWithInlineFormatting))]
    public class TextInputDialog : ChromelessWindow
    {
        #region Part Names

        /// <summary>
        /// Names must match the parts in the control template, because GetTemplateChild looks them
        /// up by these strings.
        /// </summary>
        private const string YesButtonPartName = "PART_YesButton";
        private const string NoButtonPartName = "PART_NoButton";
        private const string InputBoxPartName = "PART_InputBox";
        private const string InputBoxWithInlineFormattingName = "PART_InputBoxWithInlineFormatting";

        #endregion

        #region Private Fields

        private Button mYesButton;
        private Button mNoButton;
        private WatermarkTextBox mInputBox;
        private TextBoxWithInlineFormatting mTextBoxWithInlineFormatting;
        /// <summary>
        /// Applied once, when the window loads. A later change to the selected text is not
        /// reflected.
        /// </summary>
        private readonly TextSelectionRange mSelectionRange;

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property and sets its default value to <see cref="string.Empty"/>.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(TextInputDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="Caption"/> dependency property and sets its default value to <see cref="string.Empty"/>.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty
            = DependencyProperty.Register(
                "Caption",
                typeof(string),
                typeof(TextInputDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="YesButtonCaption"/> dependency property and sets its default value to 'OK'.
        /// </summary>
        public static readonly DependencyProperty YesButtonCaptionProperty
            = DependencyProperty.Register(
                "YesButtonCaption",
                typeof(string),
                typeof(TextInputDialog),
                new PropertyMetadata("OK"));

        /// <summary>
        /// Identifies the <see cref="NoButtonCaption"/> dependency property and sets its default value to 'Cancel'.
        /// </summary>
        public static readonly DependencyProperty NoButtonCaptionProperty
            = DependencyProperty.Register(
                "NoButtonCaption",
                typeof(string),
                typeof(TextInputDialog),
                new PropertyMetadata("Cancel"));

        /// <summary>
        /// Identifies the <see cref="InputValidatorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InputValidatorProperty
            = DependencyProperty.Register(
                "InputValidator",
                typeof(ITextValidator),
                typeof(TextInputDialog),
                new PropertyMetadata(null));
        
        /// <summary>
        /// Identifies the <see cref="ModeProperty"/> dependency property and sets its default value to <see cref="TextInputMode.OneLine"/>.
        /// </summary>
        public static readonly DependencyProperty ModeProperty
            = DependencyProperty.Register(
                "Mode",
                typeof(TextInputMode),
                typeof(TextInputDialog),
                new PropertyMetadata(TextInputMode.OneLine));

        #endregion

        #region Public Properties
        /// <summary>
        /// Set only by the yes and no actions. It stays at its default until one of them runs.
        /// </summary>
        public DialogUserChoice UserChoice { get; private set; }
        /// <summary>
        /// Gets or sets the text input in the specified <see cref="TextInputMode"/>.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the caption of the dialog.
        /// </summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the caption of the yes button.
        /// </summary>
        public string YesButtonCaption
        {
            get { return (string)GetValue(YesButtonCaptionProperty); }
            set { SetValue(YesButtonCaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the caption of the no button.
        /// </summary>
        public string NoButtonCaption
        {
            get { return (string)GetValue(NoButtonCaptionProperty); }
            set { SetValue(NoButtonCaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the object in charge of validating input as user types.
        /// </summary>
        public ITextValidator InputValidator
        {
            get { return (ITextValidator)GetValue(InputValidatorProperty); }
            set { SetValue(InputValidatorProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="TextInputMode"/> of this dialog.
        /// </summary>
        public TextInputMode Mode
        {
            get { return (TextInputMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Created in the constructor and never replaced, because OnApplyTemplate reads them
        /// through OneTime bindings and key bindings.
        /// </summary>
        private readonly DelegateCommand mYesButtonCommand;
        private readonly DelegateCommand mNoButtonCommand;

        public ICommand YesButtonCommand
        {
            get { return mYesButtonCommand; }
        }

        private void YesButtonAction()
        {
            // Setting DialogResult closes a window shown with ShowDialog. WPF throws if the window
            // was not shown that way. Text is copied before Hide and the hook, so overrides see
            // the final input.
            DialogResult = true;
            UserChoice = DialogUserChoice.Yes;
            UpdateTextFromInputTextBoxes();

            Hide();
            OnYesButtonClicked();
        }

        public ICommand NoButtonCommand
        {
            get { return mNoButtonCommand; }
        }

        private void NoButtonAction()
        {
            DialogResult = false;
            UserChoice = DialogUserChoice.No;
            // After a cancel, Text always reads as empty, whatever was typed.
            Text = string.Empty;

            Hide();
            OnNoButtonClicked();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="TextInputDialog"/> type.
        /// </summary>
        static TextInputDialog()
        {
            // Points the default style at the style keyed by this type, so the template with the
            // parts is applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TextInputDialog), new FrameworkPropertyMetadata(typeof(TextInputDialog)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputDialog"/> class.
        /// </summary>
        public TextInputDialog(TextInputMode mode, TextSelectionRange selectionRange, ITextValidator textValidator)
        {
            // Mode must be set before the template is applied. OnApplyTemplate uses it to choose
            // the confirm shortcut, and OnLoaded uses it to choose which box to prepare.
            Mode = mode;
            mSelectionRange = selectionRange;
            mYesButtonCommand = new DelegateCommand(YesButtonAction);
            mNoButtonCommand = new DelegateCommand(NoButtonAction);
            Loaded += OnLoaded;
            InputValidator = textValidator;
        }

        /// <summary>
        /// Called from <see cref="FrameworkElement" />, whenever the template is applied to the instance of this class.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            mYesButton = (Button)GetTemplateChild(YesButtonPartName);
            mNoButton = (Button)GetTemplateChild(NoButtonPartName);
            mInputBox = (WatermarkTextBox)GetTemplateChild(InputBoxPartName);
            mTextBoxWithInlineFormatting = (TextBoxWithInlineFormatting)GetTemplateChild(InputBoxWithInlineFormattingName);

            // OneTime is enough because the command properties never change.
            var yesButtonBinding = new Binding("YesButtonCommand")
            {
                Source = this,
                Mode = BindingMode.OneTime
            };
            var noButtonBinding = new Binding("NoButtonCommand")
            {
                Source = this,
                Mode = BindingMode.OneTime
            };

            // The buttons are not null-checked, so the template must supply both PART_YesButton
            // and PART_NoButton.
            BindingOperations.SetBinding(mYesButton, ButtonBase.CommandProperty, yesButtonBinding);
            BindingOperations.SetBinding(mNoButton, ButtonBase.CommandProperty, noButtonBinding);

            // Multi-line mode confirms only on Ctrl+Return. The other modes confirm on plain
            // Return.
            var yesButtonModifierKeys = Mode == TextInputMode.MultiLine
                ? ModifierKeys.Control
                : ModifierKeys.None;
            var yesKeyBinding = new KeyBinding(
                YesButtonCommand,
                Key.Return,
                yesButtonModifierKeys);

            var noKeyBinding = new KeyBinding(
                NoButtonCommand,
                Key.Escape,
                ModifierKeys.None);

            // Escape is bound on the window, so it cancels wherever focus is inside the dialog.
            // Return is bound only on PART_InputBox, so confirming by key works only while focus
            // is within that box.
            InputBindings.Add(noKeyBinding);

            if (mInputBox != null)
            {
                mInputBox.InputBindings.Add(yesKeyBinding);
            }
        }

        /// <summary>
        /// When the user presses the left mouse button down, prepares the window for movement.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Lets the chromeless window be moved by dragging any area that does not handle the
            // mouse press itself.
            DragMove();
        }

        #endregion

        /// <summary>
        /// Called after Hide. UserChoice, and Text for yes, are already set when it runs.
        /// </summary>
        protected virtual void OnYesButtonClicked()
        {
        }

        protected virtual void OnNoButtonClicked()
        {
        }

        /// <summary>
        /// Sets the <see cref="Text"/> property to whatever written in the current input text box.
        /// </summary>
        protected virtual void UpdateTextFromInputTextBoxes()
        {
            // The box for the current Mode is dereferenced without a check, so that part must
            // exist. Any other Mode leaves Text unchanged.
            switch (Mode)
            {
                case TextInputMode.OneLine:
                case TextInputMode.MultiLine:
                {
                    Text = mInputBox.Text;
                    break;
                }
                case TextInputMode.TextWithInlineFormatting:
                {
                    Text = mTextBoxWithInlineFormatting.Text;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="Text"/> property as the source of <see cref="WatermarkTextBox"/>.
        /// </summary>
        private void BindTextToInputBox()
        {
            var textBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath("Text"),
                Mode = BindingMode.TwoWay
            };

            BindingOperations.SetBinding(mInputBox, TextBox.TextProperty, textBinding);
        }

        /// <summary>
        /// Sets the <see cref="Text"/> property as the source of <see cref="TextBoxWithInlineFormatting"/>.
        /// </summary>
        private void BindTextToInputBoxWithInlineFormatting()
        {
            var textBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath("Text"),
                Mode = BindingMode.TwoWay
            };

            BindingOperations.SetBinding(mTextBoxWithInlineFormatting, TextBoxWithInlineFormatting.TextProperty, textBinding);
        }

        #region Load and Initialize

        /// <summary>
        /// Called when this window is loaded. Centers the window on its owner and focuses on input for user to start typing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because ActualWidth and ActualHeight are valid only after layout.
            // Owner must be set before showing. Example: an owner at Left 200 and 1000 wide with a
            // 400-wide dialog gives an offset of 300, so Left is 500.
            var owner = Owner;
            var ownerMidX = (owner.ActualWidth / 2) - (ActualWidth / 2);
            var ownerMidY = (owner.ActualHeight / 2) - (ActualHeight / 2);
            Left = owner.Left + ownerMidX;
            Top = owner.Top + ownerMidY;

            // Without PART_InputBox, neither box is focused or bound, in any mode.
            if (mInputBox == null)
            {
                return;
            }

            switch (Mode)
            {
                case TextInputMode.OneLine:
                case TextInputMode.MultiLine:
                {
                    InitializeIntputBox();
                    break;
                }
                case TextInputMode.TextWithInlineFormatting:
                {
                    InitializeTextBoxWithInlineFormatting();
                    break;
                }
            }
        }

        /// <summary>
        /// Prepares the <see cref="WatermarkTextBox"/> for initial input.
        /// </summary>
        private void InitializeIntputBox()
        {
            mInputBox.Focus();
            // The caret starts at 0. A given selection range then replaces it.
            mInputBox.CaretIndex = 0;
            if (!mSelectionRange.IsNullOrNone())
            {
                mInputBox.Select(mSelectionRange.FromIndex, mSelectionRange.Length);
            }
            // TwoWay binding keeps Text in step as the user types. YesButtonAction still copies
            // the text explicitly.
            BindTextToInputBox();
        }

        /// <summary>
        /// Prepares the <see cref="TextBoxWithInlineFormatting"/> for initial input.
        /// </summary>
        private void InitializeTextBoxWithInlineFormatting()
        {
            mTextBoxWithInlineFormatting.Focus();

            if (!mSelectionRange.IsNullOrNone())
            {
                mTextBoxWithInlineFormatting.Select(mSelectionRange.FromIndex, mSelectionRange.Length);
            }

            BindTextToInputBoxWithInlineFormatting();
        }

        #endregion
    }
}
