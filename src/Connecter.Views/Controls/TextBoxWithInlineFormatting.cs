/*
 * Shows text either as a formatted display block or as a plain text box with a formatting toolbar,
 * and switches between the two on click, focus, Select or a raised EnterEditModeRequest. The Ctrl
 * shortcuts and the bindable commands all go through ModifySelection, which rewrites the text box
 * text around the current selection and then places the caret or selection again. Edit mode ends
 * when the text box loses keyboard focus or the parent window is deactivated. IsInEditMode and
 * mIsHookedToWindowEvents are the shared state: entering edit mode attaches parent window
 * handlers, and those are removed after a confirmation key, a window deactivation or the first
 * window mouse-up once editing has ended. The template has to be applied before anything touches
 * the parts.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Components.InterUserMessaging;
using Connecter.Controls;
using Connecter.ViewModels;
using sybelio.Presentation.WPF.Commands;
namespace Connecter.Controls
{
    /// <summary>
    /// Uses PART_TextBlock, shown through PART_TextBlockHost, for display, and PART_TextBox plus
    /// PART_Toolbar for editing; IsInEditMode tells which of the two is in use.
    /// </summary>
    internal class TextBoxWithInlineFormatting : ContentControl
    {
        /// <summary>
        /// Binds two-way by default, so edits reach the bound source; every change runs
        /// OnTextChanged, which may reparse the display and always updates HasText.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (TextBoxWithInlineFormatting), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// Read-only to callers; only OnTextChanged sets it, through this key.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(false));
        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        /// <summary>
        /// LinkSelection inserts this as the link title and then uses its Length to select it, so
        /// changing the text keeps the selection aligned.
        /// </summary>
        private const string LinkTitlePlaceholderText = "link title";
        /// <summary>
        /// Inserted as the link target when no URL is found; its Length likewise sizes the
        /// selection placed over it.
        /// </summary>
        private const string LinkUrlPlaceholderText = "link url or connecter path";

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(false));

        public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register("CaretBrush", typeof (Brush), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof (TextWrapping), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(TextWrapping.Wrap));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(false));

        public static readonly DependencyProperty AcceptsTabProperty = DependencyProperty.Register("AcceptsTab", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(true));

        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof (string), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(true));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof (TextAlignment), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof (Color), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(StringUtil.ToColor("#FF7c44")));

        public static readonly DependencyProperty MoveFocusOnConfirmationProperty = DependencyProperty.Register("MoveFocusOnConfirmation", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(true));

        /// <summary>
        /// While this is true, focus leaving the text box does not end edit mode; setting it back
        /// to false returns keyboard focus to the text box.
        /// </summary>
        public static readonly DependencyProperty IsColorPickerOpenedProperty = DependencyProperty.Register("IsColorPickerOpened", typeof (bool), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(false, OnIsColorPickerOpenedChanged));

        public static readonly DependencyProperty BoldCommandProperty = DependencyProperty.Register("BoldCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty ItalicCommandProperty = DependencyProperty.Register("ItalicCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty UndedrlineCommandProperty = DependencyProperty.Register("UndedrlineCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty StrikethroughCommandProperty = DependencyProperty.Register("StrikethroughCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty LinkCommandProperty = DependencyProperty.Register("LinkCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        public static readonly DependencyProperty InsertColorCommandProperty = DependencyProperty.Register("InsertColorCommand", typeof (ICommand), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null));

        /// <summary>
        /// A view model can raise this request to start editing; subscription to its Raised event
        /// is kept by OnEnterEditModeRequestChanged, OnLoaded and OnUnloaded together.
        /// </summary>
        public static readonly DependencyProperty EnterEditModeRequestProperty = DependencyProperty.Register("EnterEditModeRequest", typeof (IViewModelRequest), typeof (TextBoxWithInlineFormatting), new PropertyMetadata(null, OnEnterEditModeRequestChanged));

        /// <summary>
        /// Marks a left press that may turn into a click-to-edit; it is cleared when the button is
        /// found released, when a link opens, when the display gets a non-empty selection and after
        /// every left release.
        /// </summary>
        private bool mIsMouseDown;
        private Point mLastKnownMousePoint;
        /// <summary>
        /// Length of the latest mouse-move step while the button is held, not a running total; zero
        /// means no movement since the press.
        /// </summary>
        private double mMoveDistance;

        /// <summary>
        /// Template parts, null until OnApplyTemplate; most methods below dereference them without
        /// checks.
        /// </summary>
        private TextBox mTextBox;
        private UIElement mTextBlockHost;
        private FormattedTextBlock mTextBlock;
        private UIElement mToolbar;
        /// <summary>
        /// Prevents a second subscription to the parent window; it stays false when no window was
        /// found, so a later hook attempt tries again.
        /// </summary>
        private bool mIsHookedToWindowEvents;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxWithInlineFormatting) d).OnTextChanged();
        }

        private void OnTextChanged()
        {
            // While the user types, the text box holds keyboard focus and the display is left
            // alone; EnterEditMode and ExitEditMode reparse it instead.
            if (mTextBox != null && !mTextBox.IsKeyboardFocused)
            {
                RefreshText();
            }

            HasText = Text.IsNotNullOrEmpty();
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool HasText
        {
            get { return (bool) GetValue(HasTextProperty); }
            private set { SetValue(HasTextPropertyKey, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Brush CaretBrush
        {
            get { return (Brush) GetValue(CaretBrushProperty); }
            set { SetValue(CaretBrushProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping) GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool) GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public bool AcceptsTab
        {
            get { return (bool) GetValue(AcceptsTabProperty); }
            set { SetValue(AcceptsTabProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string) GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public bool AcceptsReturn
        {
            get { return (bool) GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment) GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool MoveFocusOnConfirmation
        {
            get { return (bool) GetValue(MoveFocusOnConfirmationProperty); }
            set { SetValue(MoveFocusOnConfirmationProperty, value); }
        }

        private static void OnIsColorPickerOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxWithInlineFormatting) d).OnIsColorPickerOpenedChanged((bool) e.NewValue);
        }

        /// <summary>
        /// Needs mTextBox from the template, because it is focused without a check.
        /// </summary>
        private void OnIsColorPickerOpenedChanged(bool isColorPickerOpened)
        {
            if (!isColorPickerOpened)
            {
                mTextBox.Focus();
            }
        }

        public bool IsColorPickerOpened
        {
            get { return (bool) GetValue(IsColorPickerOpenedProperty); }
            set { SetValue(IsColorPickerOpenedProperty, value); }
        }

        public ICommand BoldCommand
        {
            get { return (ICommand) GetValue(BoldCommandProperty); }
            set { SetValue(BoldCommandProperty, value); }
        }

        public ICommand ItalicCommand
        {
            get { return (ICommand) GetValue(ItalicCommandProperty); }
            set { SetValue(ItalicCommandProperty, value); }
        }

        public ICommand UndedrlineCommand
        {
            get { return (ICommand) GetValue(UndedrlineCommandProperty); }
            set { SetValue(UndedrlineCommandProperty, value); }
        }

        public ICommand StrikethroughCommand
        {
            get { return (ICommand) GetValue(StrikethroughCommandProperty); }
            set { SetValue(StrikethroughCommandProperty, value); }
        }

        public ICommand LinkCommand
        {
            get { return (ICommand) GetValue(LinkCommandProperty); }
            set { SetValue(LinkCommandProperty, value); }
        }

        public ICommand InsertColorCommand
        {
            get { return (ICommand) GetValue(InsertColorCommandProperty); }
            set { SetValue(InsertColorCommandProperty, value); }
        }

        private static void OnEnterEditModeRequestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxWithInlineFormatting) d).OnEnterEditModeRequestChanged((IViewModelRequest) e.OldValue, (IViewModelRequest) e.NewValue);
        }

        /// <summary>
        /// Swaps the subscription only once loaded; a request set before loading is picked up by
        /// OnLoaded, so no request is subscribed twice.
        /// </summary>
        private void OnEnterEditModeRequestChanged(IViewModelRequest oldValue, IViewModelRequest newValue)
        {
            if (IsLoaded)
            {
                if (oldValue != null)
                {
                    oldValue.Raised -= OnEnterEditModelRequestRaisedEventHandler;
                }

                if (newValue != null)
                {
                    newValue.Raised += OnEnterEditModelRequestRaisedEventHandler;
                }
            }
        }

        private void OnEnterEditModelRequestRaisedEventHandler(object sender, EventArgs e)
        {
            // Raising the request while read-only or already editing has no effect.
            if (!IsReadOnly && !IsInEditMode)
            {
                EnterEditMode();
            }
        }

        public IViewModelRequest EnterEditModeRequest
        {
            get { return (IViewModelRequest) GetValue(EnterEditModeRequestProperty); }
            set { SetValue(EnterEditModeRequestProperty, value); }
        }

        /// <summary>
        /// Each instance gets its own commands, wrapping the same actions the Ctrl shortcuts in
        /// OnPreviewKeyDown call.
        /// </summary>
        public TextBoxWithInlineFormatting()
        {
            BoldCommand = new DelegateCommand(MakeSelectionBold);
            ItalicCommand = new DelegateCommand(MakeSelectionItalic);
            UndedrlineCommand = new DelegateCommand(UnderlineSelection);
            StrikethroughCommand = new DelegateCommand(StrikethroughSelection);
            LinkCommand = new DelegateCommand(LinkSelection);
            InsertColorCommand = new DelegateCommand(InsertColor);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Enters edit mode and selects a range in the text box; Select(4, 3) on "see the docs"
        /// selects "the". It does nothing when already editing, and unlike OnGotFocus it enters
        /// edit mode even when IsReadOnly is set.
        /// </summary>
        public void Select(int fromIndex, int length)
        {
            if (!IsInEditMode)
            {
                // Focusing may already enter edit mode through OnGotFocus; the second
                // EnterEditMode call only repeats steps that change nothing, and
                // HookToWindowEvents is guarded.
                Focus();
                EnterEditMode();
                mTextBox.Select(fromIndex, length);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // PART_TextBox must be a TextBox and PART_TextBlock a FormattedTextBlock, since
            // handlers are attached to both below without null checks; PART_TextBlockHost and
            // PART_Toolbar are needed once edit mode starts.
            mTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            mTextBlock = GetTemplateChild("PART_TextBlock") as FormattedTextBlock;
            mTextBlockHost = GetTemplateChild("PART_TextBlockHost") as UIElement;
            mToolbar = GetTemplateChild("PART_Toolbar") as UIElement;

            mTextBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocusEventHandler;
            mTextBlock.OpeningLink += OnTextBlockOpeningLinkEventHandler;
            mTextBlock.SelectedTextRangeChanged += OnTextBlockSelectedTextRangeChangedEventHandler;

            // Text set before the template existed found mTextBlock null and was not rendered, so
            // it is rendered here.
            RefreshText();

            // Catches up on focus that arrived before the template was applied.
            if (IsFocused && !IsReadOnly && !IsInEditMode)
            {
                EnterEditMode();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Shortcuts apply only while the text box is Visible, and the Modifiers comparison
            // needs exactly Ctrl, so Ctrl+Shift+B does nothing here.
            if (mTextBox.Visibility == Visibility.Visible)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        case Key.B:
                            MakeSelectionBold();
                            break;
                        case Key.I:
                            MakeSelectionItalic();
                            break;
                        case Key.K:
                            LinkSelection();
                            break;
                        case Key.U:
                            UnderlineSelection();
                            break;
                        case Key.S:
                            StrikethroughSelection();
                            break;
                        case Key.P:
                            InsertColor();
                            break;
                    }
                }
            }

                // text copy outside edit mode
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Copies only a non-empty selection made in the display block; with nothing
                // selected, Ctrl+C does nothing here.
                if (e.Key == Key.C)
                {
                    if (mTextBlock != null && mTextBlock.SelectedTextRange != null && !mTextBlock.SelectedTextRange.IsEmpty)
                    {
                        ClipboardService.CopyStringToClipboard(mTextBlock.SelectedTextRange.Text);
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The helper reports whether the key confirmed the text; if it did, parts left Hidden
            // are collapsed and the window handlers are released at once, with no need to wait for
            // a window event.
            var isConfirmationKeyUsed = TextConfirmationWithKeyFunction.Execute(this, e);
            if (isConfirmationKeyUsed)
            {
                CollapseTextBoxAndToolbarIfHidden();
                UnhookFromWindowEvents();
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);

            // Marking the tunnelling event handled keeps right-button presses from reaching the
            // text box and display block inside.
            e.Handled = true; // eat event
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);

            e.Handled = true; // eat event
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // A read-only control is never put into edit mode by a click, and a Ctrl+click is not
            // tracked as a click-to-edit.
            if (IsReadOnly || Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                return;
            }

            mIsMouseDown = true;
            mLastKnownMousePoint = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // With the button up, any earlier press no longer counts, so tracking is reset.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                mIsMouseDown = false;
                mMoveDistance = 0;
            }
            else if (mIsMouseDown)
            {
                Point currentPoint = e.GetPosition(this);
                // Measures only this step: a move from (10,10) to (13,14) gives 5.
                mMoveDistance = Math.Abs((mLastKnownMousePoint - currentPoint).Length);

                mLastKnownMousePoint = currentPoint;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (mIsMouseDown)
            {
                // Enters edit mode when the last step did not move or the display holds no
                // selection; a drag that selects text has normally cleared mIsMouseDown through
                // OnTextBlockSelectedTextRangeChangedEventHandler, so the display stays for
                // copying.
                if (mMoveDistance == 0 || mTextBlock.SelectedTextRange == null || mTextBlock.SelectedTextRange.IsEmpty)
                {
                    if (!IsInEditMode)
                    {
                        EnterEditMode();
                    }
                }
            }

            // Reset on every release so the next press starts clean.
            ResetMouseTrackingState();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // Focus received before the control is loaded does not switch modes here.
            if (IsLoaded && !IsReadOnly && !IsInEditMode)
            {
                EnterEditMode();
            }
        }

        /// <summary>
        /// Reparses first, then shows and focuses the text box, hides the display and shows the
        /// toolbar; IsInEditMode is set only after the window handlers that later end or tidy up
        /// the mode are attached.
        /// </summary>
        private void EnterEditMode()
        {
            RefreshText();

            mTextBox.Visibility = Visibility.Visible;
            mTextBox.Focus();
            Keyboard.Focus(mTextBox);

            mTextBlockHost.Visibility = Visibility.Collapsed;
            mToolbar.Visibility = Visibility.Visible;

            HookToWindowEvents();

            IsInEditMode = true;
        }

        private void ExitEditMode()
        {
            // Cleared first, because hiding the focused text box and moving focus below can raise
            // LostKeyboardFocus, and that handler would otherwise call ExitEditMode again.
            IsInEditMode = false;

            // deselect any text
            mTextBox.Select(0, 0);

            // show visual state
            mTextBox.Visibility = Visibility.Hidden;
            mTextBlockHost.Visibility = Visibility.Visible;
            // The text box and toolbar are only Hidden here, keeping their layout space, until
            // CollapseTextBoxAndToolbarIfHidden collapses them after a confirmation key, a
            // deactivation or the next window mouse-up.
            mToolbar.Visibility = Visibility.Hidden;

            // Reparses after the text box has been hidden, so the display shows the final Text.
            RefreshText();

            if (MoveFocusOnConfirmation)
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
        }

        private void HookToWindowEvents()
        {
            if (mIsHookedToWindowEvents)
            {
                return;
            }

            Window window = this.FindParentWindow();
            if (window != null)
            {
                window.Deactivated += OnWindowDeactivatedEventHandler;
                // Because handledEventsToo is true, a left-button release anywhere in the window
                // reaches the handler even when an inner element has already handled it.
                window.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnParentWindowMouseButtonUpEventHandler), true);

                mIsHookedToWindowEvents = true;
            }
        }

        /// <summary>
        /// If no parent window is found, nothing is detached and mIsHookedToWindowEvents keeps its
        /// value.
        /// </summary>
        private void UnhookFromWindowEvents()
        {
            Window window = this.FindParentWindow();
            if (window != null)
            {
                UnhookFromWindowEvents(window);
            }
        }

        private void UnhookFromWindowEvents(Window window)
        {
            if (!mIsHookedToWindowEvents)
            {
                return;
            }

            window.Deactivated -= OnWindowDeactivatedEventHandler;
            // A new delegate over the same target and method compares equal to the one that was
            // added, so RemoveHandler finds and removes it.
            window.RemoveHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnParentWindowMouseButtonUpEventHandler));

            mIsHookedToWindowEvents = false;
        }

        private void RefreshText()
        {
            if (mTextBlock == null)
            {
                return;
            }

            // Null or empty Text simply clears the display's inlines.
            if (String.IsNullOrEmpty(Text))
            {
                mTextBlock.Inlines.Clear();
                return;
            }

            // The parser takes the text by ref and may change it; passing a local copy leaves Text
            // itself untouched.
            string parsedText = Text;
            TextBlockWithInlineFormattingTextParser.Parse(mTextBlock, ref parsedText);
        }

        private void ResetMouseTrackingState()
        {
            mIsMouseDown = false;
            mMoveDistance = 0;
        }

        #region Formatting Editing Commands

        private void MakeSelectionBold()
        {
            InsertAroundSelection("**");
        }

        private void MakeSelectionItalic()
        {
            InsertAroundSelection("*");
        }

        private void UnderlineSelection()
        {
            InsertAroundSelection("__");
        }

        private void StrikethroughSelection()
        {
            InsertAroundSelection("~~");
        }

        private void InsertColor()
        {
            // With a selection, a space and the colour text go right after it and no caret or
            // range is returned, so ModifySelection falls back to the original selection: "red"
            // selected in "red" becomes "red #123456". Without a selection, the colour text goes
            // in at the caret and the caret moves past it: caret 4 in "see " plus "#123456" leaves
            // the caret at 11.
            ModifySelection(data =>
                            {
                                if (data.SelectionLength > 0)
                                {
                                    data.TextBuilder.Insert(data.SelectionEnd, String.Format(" {0}", GetColorText()));

                                    return new ModitySelectionResult(insertedPrefixLength: 0,
                                                                     newCaretPosition: -1,
                                                                     selectionRange: null);
                                }

                                var addedText = GetColorText();

                                data.TextBuilder.Insert(data.SelectionEnd, addedText);

                                return new ModitySelectionResult(insertedPrefixLength: 0,
                                                                 newCaretPosition: data.SelectionEnd + addedText.Length,
                                                                 selectionRange: null);
                            });
        }

        private string GetColorText()
        {
            // Color.ToString() gives "#AARRGGBB"; when both alpha digits are F the alpha is
            // dropped, so "#FF123456" becomes "#123456", while "#80123456" is returned unchanged.
            // The Length test keeps indexes 1 and 2 in range.
            string colorText = Color.ToString();
            if (colorText.Length > 7 && IsHexF(colorText, 1) && IsHexF(colorText, 2))
            {
                return String.Format("#{0}", colorText.Substring(3));
            }

            return colorText;
        }

        /// <summary>
        /// True when the character at index is F in either case.
        /// </summary>
        private bool IsHexF(string text, int index)
        {
            return text[index] == 'F' || text[index] == 'f';
        }

        private void LinkSelection()
        {
            ModifySelection(data =>
                            {
                                TextSelectionRange selectionRangeModifier = null;
                                if (data.SelectionLength == 0) // no selection, insert placeholder link
                                {
                                    // With no selection, the whole placeholder link goes in at the
                                    // caret and the title placeholder is selected; it starts one
                                    // character after the opening bracket.
                                    data.TextBuilder.Insert(data.SelectionStart, String.Format("[{0}]({1})", LinkTitlePlaceholderText, LinkUrlPlaceholderText));

                                    selectionRangeModifier = new TextSelectionRange(data.SelectionStart + 1, LinkTitlePlaceholderText.Length);
                                }
                                else // selection, check for valid URL
                                {
                                    // The URL helpers are given the whole text and a start index,
                                    // not just the selected characters.
                                    var selectedText = data.TextBuilder.ToString();

                                    string url = null;
                                    // url is set only when the text at SelectionStart starts with
                                    // a URL protocol or a message prefix and the matching helper
                                    // returns a value.
                                    if (UrlValidator.StartsWithUrlProtocol(ref selectedText, data.SelectionStart))
                                    {
                                        UrlValidator.TryGetFirstHttpUrl(ref selectedText, data.SelectionStart, out url);
                                    }
                                    else if (InterUserMessageService.StartsWithMessagePrefix(ref selectedText, data.SelectionStart))
                                    {
                                        InterUserMessageService.TryGetFirstMessage(ref selectedText, data.SelectionStart, out url);
                                    }

                                    if (url.IsNotNullOrEmpty())
                                    {
                                        // insert link and use valid URL as link URL
                                        string addedText = String.Format("[{0}](", LinkTitlePlaceholderText);
                                        data.TextBuilder.Insert(data.SelectionStart, addedText);
                                        data.TextBuilder.Insert(data.SelectionStart + addedText.Length + url.Length, ")");

                                        selectionRangeModifier = new TextSelectionRange(data.SelectionStart + 1, LinkTitlePlaceholderText.Length);
                                    }
                                    else
                                    {
                                        // The selection becomes the title: "[" shifts it by one,
                                        // so the suffix goes in at SelectionEnd + 1. The URL
                                        // placeholder starts after "[" plus "](", hence the + 3;
                                        // for "hello" at 0 it starts at 8 in "[hello](link url or
                                        // connecter path)".
                                        data.TextBuilder.Insert(data.SelectionStart, "[");
                                        data.TextBuilder.Insert(data.SelectionEnd + 1, String.Format("]({0})", LinkUrlPlaceholderText));

                                        selectionRangeModifier = new TextSelectionRange(data.SelectionStart + data.SelectionLength + 3, LinkUrlPlaceholderText.Length);
                                    }
                                }

                                return new ModitySelectionResult(insertedPrefixLength: 0,
                                                                 newCaretPosition: -1,
                                                                 selectionRange: selectionRangeModifier);
                            });
        }

        /// <summary>
        /// A snapshot of the selection taken before any edit; its indexes refer to the original
        /// text, so an action that inserts at SelectionStart first must add that insert's length
        /// when it inserts at SelectionEnd.
        /// </summary>
        private class ModifyTextySelectionData
        {
            public readonly StringBuilder TextBuilder;
            public readonly int SelectionStart;
            public readonly int SelectionEnd;
            public readonly int SelectionLength;

            public ModifyTextySelectionData(StringBuilder textBuilder, int selectionStart, int selectionEnd, int selectionLength)
            {
                TextBuilder = textBuilder;
                SelectionStart = selectionStart;
                SelectionEnd = selectionEnd;
                SelectionLength = selectionLength;
            }
        }

        /// <summary>
        /// Tells ModifySelection where to put the selection after the edit: a NewCaretPosition
        /// above -1 wins, then a SelectionRange, and otherwise the original selection is shifted
        /// right by InsertedPrefixLength.
        /// </summary>
        private class ModitySelectionResult
        {
            public readonly int InsertedPrefixLength;
            public readonly int NewCaretPosition;

            public readonly TextSelectionRange SelectionRange;

            public ModitySelectionResult(int insertedPrefixLength = 0, int newCaretPosition = -1, TextSelectionRange selectionRange = null)
            {
                InsertedPrefixLength = insertedPrefixLength;
                SelectionRange = selectionRange;
                NewCaretPosition = newCaretPosition;
            }
        }

        /// <summary>
        /// Copies the text box text into a StringBuilder, lets the action edit it, writes the whole
        /// text back, and then sets the caret or selection the action asked for, all in the edited
        /// text's indexes.
        /// </summary>
        private void ModifySelection(Func<ModifyTextySelectionData, ModitySelectionResult> action)
        {
            try
            {
                int selectionLength = mTextBox.SelectionLength;
                int selectionStart = mTextBox.SelectionStart;
                int selectionEnd = selectionStart + selectionLength;
                var textBuilder = new StringBuilder(mTextBox.Text);

                ModitySelectionResult selectionResult = action(new ModifyTextySelectionData(textBuilder, selectionStart, selectionEnd, selectionLength));

                // first assign new text, then update selection
                mTextBox.Text = textBuilder.ToString();

                // update selection
                if (selectionResult.NewCaretPosition > -1)
                {
                    mTextBox.CaretIndex = selectionResult.NewCaretPosition;
                }
                else if (selectionResult.SelectionRange.IsNotNullOrNone())
                {
                    mTextBox.Select(selectionResult.SelectionRange.FromIndex, selectionResult.SelectionRange.Length);
                }
                else
                {
                    // Shifting by the prefix length keeps the same characters selected after
                    // markers were wrapped around them.
                    mTextBox.Select(selectionStart + selectionResult.InsertedPrefixLength, selectionLength);
                }
            }
            catch (Exception)
            {
            }
        }

        private void InsertAroundSelection(string prefixSuffixText)
        {
            ModifySelection(data =>
                            {
                                // "**" around "b" in "abc" (start 1, length 1): the first insert
                                // gives "a**bc", the second goes in at 2 + 2 = 4, giving
                                // "a**b**c", and "b" is selected again at 3.
                                data.TextBuilder.Insert(data.SelectionStart, prefixSuffixText);
                                data.TextBuilder.Insert(data.SelectionEnd + prefixSuffixText.Length, prefixSuffixText);

                                return new ModitySelectionResult(insertedPrefixLength: prefixSuffixText.Length);
                            });
        }

        #endregion

        /// <summary>
        /// Turns parts left Hidden by ExitEditMode into Collapsed so they stop taking layout space;
        /// parts that are Visible during editing are not touched.
        /// </summary>
        private void CollapseTextBoxAndToolbarIfHidden()
        {
            if (mTextBox.Visibility == Visibility.Hidden)
            {
                mTextBox.Visibility = Visibility.Collapsed;
            }

            if (mToolbar.Visibility == Visibility.Hidden)
            {
                mToolbar.Visibility = Visibility.Collapsed;
            }
        }

        #region Parent Window Events

        /// <summary>
        /// Subscribes to whatever request is set at load time; OnUnloaded undoes the same
        /// subscription.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            IViewModelRequest request = EnterEditModeRequest;
            if (request != null)
            {
                request.Raised += OnEnterEditModelRequestRaisedEventHandler;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            IViewModelRequest request = EnterEditModeRequest;
            if (request != null)
            {
                request.Raised -= OnEnterEditModelRequestRaisedEventHandler;
            }

            // Detaches from the window so it holds no handler delegates that point at an unloaded
            // control.
            if (mIsHookedToWindowEvents)
            {
                UnhookFromWindowEvents();
            }
        }

        /// <summary>
        /// Deactivation ends editing without waiting for focus loss, then collapses and detaches;
        /// sender is the window that HookToWindowEvents subscribed to.
        /// </summary>
        private void OnWindowDeactivatedEventHandler(object sender, EventArgs e)
        {
            if (IsInEditMode)
            {
                ExitEditMode();
            }

            CollapseTextBoxAndToolbarIfHidden();

            UnhookFromWindowEvents((Window) sender);
        }

        /// <summary>
        /// While editing this does nothing, so clicks inside the text box or toolbar keep them;
        /// once editing has ended, for example through focus loss, the next left release in the
        /// window collapses the hidden parts and detaches.
        /// </summary>
        private void OnParentWindowMouseButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (IsInEditMode)
            {
                return;
            }

            CollapseTextBoxAndToolbarIfHidden();

            UnhookFromWindowEvents((Window) sender);
        }

        #endregion

        #region Formatted Text Event Handlers

        /// <summary>
        /// Resets tracking so the click that opened a link does not also enter edit mode on
        /// release.
        /// </summary>
        private void OnTextBlockOpeningLinkEventHandler(object sender, EventArgs e)
        {
            ResetMouseTrackingState();
        }

        private void OnTextBoxLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus leaving the text box ends editing, except while IsColorPickerOpened is true;
            // closing the picker refocuses the text box.
            if (!IsColorPickerOpened && IsInEditMode)
            {
                ExitEditMode();
            }
        }

        private void OnTextBlockSelectedTextRangeChangedEventHandler(object sender, TextSelectedEventArgs e)
        {
            // A non-empty selection in the display turns the press into text selection, so the
            // release does not enter edit mode.
            if (!e.IsRangeNullOrEmpty)
            {
                ResetMouseTrackingState();
            }
        }

        #endregion
    }
}
