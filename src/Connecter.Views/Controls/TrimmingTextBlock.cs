using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Controls
{
    /// <summary>
    /// Derived class of TextBlock with the basic difference: this control trims the text automatically
    /// if the space available to display is less than the space required to fully display the entire
    /// text.
    ///
    /// The control provides multiple ways of trimming the displayed text based on the value set for
    /// the EllipsisFormat property. The control also provides a dependency property that is internally
    /// used by framework to set the the text it trims. This dependency property is also exposed to the
    /// outside so that application developers can forcibly set a text to the control, when they do not
    /// want the framework to access the Text property (For ex: In WPF TextBlock, Text is exposed as a
    /// content property and hence it calls InvalidateMeasure every-time the Text is accessed. This is
    /// not a desired behavior in certain scenarios. In such cases, application developers can set the
    /// text to the dependency property directly.)
    /// </summary>
    public class TrimmingTextBlock : TextBlock
    {
        #region Dependency Properties

        /// <summary>
        /// TextBeforeTrimming holds the full text and Text holds only the trimmed result. Each
        /// retrim starts again from this value, so widening the parent can bring back text that was
        /// cut earlier.
        /// </summary>
        public static readonly DependencyProperty TextBeforeTrimmingProperty =
            DependencyProperty.Register("TextBeforeTrimming", typeof (string), typeof (TrimmingTextBlock),
                new PropertyMetadata(null, OnTextBeforeTrimmingPropertyChanged));

        /// <summary>
        /// This property has no change callback. A new mode takes effect at the next
        /// TextBeforeTrimming change or parent resize.
        /// </summary>
        public static readonly DependencyProperty TrimmingModeProperty =
            DependencyProperty.Register("TrimmingMode", typeof (EllipsisFormat), typeof (TrimmingTextBlock));

        /// <summary>
        /// This value is added to the measured width before comparing. With the default of 30, text
        /// measuring 170 in a width of 190 counts as 200 and is trimmed.
        /// </summary>
        public static readonly DependencyProperty MeasureCorrectionProperty =
            DependencyProperty.Register("MeasureCorrection", typeof (int), typeof (TrimmingTextBlock),
                new PropertyMetadata(30));

        /// <summary>
        /// When true, MaxWidth is the only limit. MaxWidth defaults to infinity, so nothing is
        /// trimmed unless it is set.
        /// </summary>
        public static readonly DependencyProperty CompareMaxWidthProperty =
            DependencyProperty.Register("CompareMaxWidth", typeof (bool), typeof (TrimmingTextBlock));

        #endregion

        #region Member Variables

        /// <summary>
        /// Matches trailing non-word characters and a word at the end of the searched range. It is
        /// used to pull an End cut back to a word boundary.
        /// </summary>
        private static readonly Regex PrevWord = new Regex(@"\W*\w*$");

        /// <summary>
        /// Matches a word and the non-word characters after it from the start position. It is used
        /// to push a Start cut forward to a word boundary.
        /// </summary>
        private static readonly Regex NextWord = new Regex(@"\w*\W*");

        private const string EllipsisChars = "...";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the space available horizontally to display the text.
        /// </summary>
        private double WidthInternal
        {
            get
            {
                // Without a parent, the control's own ActualWidth is used. Otherwise Parent must
                // be a FrameworkElement for the cast below.
                if (Parent == null)
                {
                    return ActualWidth;
                }

                // Gets a value indicating the width of the parent container.
                return ((FrameworkElement) Parent).ActualWidth;
            }
        }

        /// <summary>
        /// Allows to externally force the control to trim the text based on its dependency property - TextBeforeTrimming.
        /// This property triggers the control to validate Text again whenever it changes.
        /// </summary>
        public string TextBeforeTrimming
        {
            get => (string) GetValue(TextBeforeTrimmingProperty);

            set => SetValue(TextBeforeTrimmingProperty, value);
        }

        /// <summary>
        /// Framework internally invokes this method whenever the TextBeforeTrimming is changed. This change occurs
        /// even when the framework internally changes the Text property.
        /// </summary>
        private static void OnTextBeforeTrimmingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrimmingTextBlock) d).OnTextBeforeTrimmingChanged((string) e.OldValue, (string) e.NewValue);
        }

        /// <summary>
        /// Validates the text and trims it if required. Note since Text property needs to be trimmed, the actual change
        /// happens in dependency property - TextBeforeTrimming.
        /// </summary>
        private void OnTextBeforeTrimmingChanged(string oldValue, string newValue)
        {
            // Trimming always starts from the new full value, never from the current Text.
            Text = Compact(newValue, TrimmingMode);
        }

        public EllipsisFormat TrimmingMode
        {
            get => (EllipsisFormat) GetValue(TrimmingModeProperty);

            set => SetValue(TrimmingModeProperty, value);
        }

        /// <summary>
        /// Exposes the measure correction that needs to be subtracted with the measured maximum width available to
        /// understand if the text needs to be trimmed or not. The measured maximum width is normally higher than the
        /// actual width available to fit the text because of underlying computation that happens while measuring
        /// available width. As we are currently not getting exact values of the width in which the control is placed,
        /// let us keep this correction for patching up.
        /// </summary>
        public int MeasureCorrection
        {
            get => (int) GetValue(MeasureCorrectionProperty);

            set => SetValue(MeasureCorrectionProperty, value);
        }

        /// <summary>
        /// Application developers can specify whether to ignore the resulting Width property of the control and just
        /// consider the MaxWidth for computing the width available for the text.
        /// </summary>
        public bool CompareMaxWidth
        {
            get => (bool) GetValue(CompareMaxWidthProperty);

            set => SetValue(CompareMaxWidthProperty, value);
        }

        #endregion

        /// <summary>
        /// Accessing the Parent property in the Loaded event handler does not help much because sometimes parent
        /// is null while sometimes it is not. So it is better to access it in the OnInitialized handler to be 
        /// consistent.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Resize tracking is attached only when a parent exists at this point. A block without
            // one here never retrims when the space changes.
            if (Parent != null)
            {
                ((FrameworkElement) Parent).SizeChanged += OnParentSizeChangedEventHandler;
            }
        }

        #region Private Methods

        /// <summary>
        /// This method trims the text based on EllipsisType LUT that is related to the control. This method first
        /// examines the options flags to decide on the type of trimming to be done. Once it is decided, it invokes
        /// the respective methods to do the actual trimming of the text.
        /// </summary>
        private string Compact(string text, EllipsisFormat options)
        {
            // No need to trim if the options is set to none or there is no text to trim.
            if (options == EllipsisFormat.None || string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Get the maximum width available for the Textblock that is used to render the text because Width
            // property returns the specified width (and not the actual width of the control that is available 
            // for display).
            //
            // Do not consider the minimum width for the textblock control that we are preparing for ellipsis. This
            // is because maximum width is what is available for the textblock to render its rendering control and
            // minimum width may be a specified value that textblock has been set up - external to the consideration
            // of actual width available for it. 
            double width = CompareMaxWidth ? MaxWidth : Math.Max(WidthInternal, MinWidth);

            // Text that already fits is returned unchanged and the search is skipped.
            if (!TextNeedsTrimming(text, FontFamily, FontStyle, FontWeight, FontStretch, FontSize, Foreground, width))
            {
                return text;
            }

            // These defaults trim the whole text as one string and add nothing around it. Only
            // path mode fills disk and filename.
            string disk = "";
            string path = text;
            string filename = "";

            bool handlePath = options.HasFlag(EllipsisFormat.Path);
            // Example: "C:\dir\sub\file.txt" gives disk "C:\", path "dir\sub" and filename
            // "file.txt". Only the directory part is shortened, and root and filename stay whole.
            if (handlePath && Path.GetDirectoryName(text) != null)
            {
                disk = Path.GetPathRoot(text);
                path = Path.GetDirectoryName(text).Substring(disk.Length);
                filename = Path.GetFileName(text);
            }

            // low is the largest kept length known to fit so far, and count is the next step size.
            int low = 0;
            int count = path.Length;
            string candidate = "";

            // Binary search algorithm to find the optimal matching string that fits the available width.
            while (count > 1)
            {
                // The step halves, rounding up. For a path of 10 characters the steps are 5, 3, 2
                // and 1, each added to low for the next trial.
                count -= count / 2;
                int left = low + count;
                int right = path.Length;
            
                // Trials that would keep more characters than the path has are skipped.
                if (left <= right)
                {
                    if (options.HasFlag(EllipsisFormat.Middle))
                    {
                        // For middle ellipsis, spread the characters to be removed equally to the start and the end portions.
                        right -= left / 2;
                        // Example: path length 20 and 10 kept characters give left 5 and right 15,
                        // so the first 5 and last 5 characters are kept.
                        left -= left / 2;
                    }
                    else if (options.HasFlag(EllipsisFormat.Start))
                    {
                        // For start ellipsis, remove the characters to be removed at the start.
                        right -= left;
                        // Keeps the last `left` characters. Middle is checked first, so it wins
                        // when both Middle and Start are set.
                        left = 0;
                    }

                    if (options.HasFlag(EllipsisFormat.Word))
                    {
                        // Extend the characters toward the beginning to match word.
                        if (options.HasFlag(EllipsisFormat.End))
                        {
                            // Drops a partly kept last word so the cut falls between words.
                            left -= PrevWord.Match(path, 0, left).Length;
                        }

                        // Extend the characters toward the end to match word.
                        if (options.HasFlag(EllipsisFormat.Start))
                        {
                            // Skips past a partly kept first word so the cut falls between words.
                            right += NextWord.Match(path, right).Length;
                        }
                    }

                    string show = path.Substring(0, left) + EllipsisChars + path.Substring(right);
                    if (handlePath)
                    {
                        // Root and filename are put back around the shortened directory, so the
                        // filename is never cut.
                        show = Path.Combine(Path.Combine(disk, show), filename);
                    }

                    if (!TextNeedsTrimming(show, FontFamily, FontStyle, FontWeight, FontStretch, FontSize, Foreground,
                        width))
                    {
                        // A fitting trial raises low, so later, smaller steps try to keep more. A
                        // trial that does not fit leaves low, and the next step is smaller.
                        low += count;
                        candidate = show;
                    }
                }
            }

            // Handles special case like the string may be small to fit the ellipsis.
            if (low == 0)
            {
                // No trial fitted, not even one kept character with the ellipsis.
                if (!handlePath)
                {
                    return EllipsisChars;
                }

                // Handle special case for path where the string may be small to fit, in such cases
                // just use the filename.
                if (disk.Length == 0 && path.Length == 0)
                {
                    // Example: "file.txt" has an empty disk and path, so the loop never runs and
                    // the filename is returned as is.
                    return filename;
                }

                // Remove the special case candidates - they get clipped even after trimming because
                // the final string is determined based on the algorithm to check if it fits suing
                // TextNeedsTrimming method which uses Formatted text.
                candidate = Path.Combine(Path.Combine(disk, EllipsisChars), filename);
                // If root plus ellipsis plus filename is still too wide, the root is dropped too.
                // This last candidate is returned without another check.
                if (TextNeedsTrimming(candidate, FontFamily, FontStyle, FontWeight, FontStretch, FontSize, Foreground,
                    width))
                {
                    // Try with the filename.
                    candidate = Path.Combine(EllipsisChars, filename);
                }
            }

            return candidate;
        }

        /// <summary>
        /// This method checks if the given text needs to be trimmed. To do this, it uses Formatted text and
        /// checks how much width is required to fully display the given text. In the end, it compares the
        /// resulting actual width with the available width - if it needs more width - the text is not able
        /// to fit and we need to trim it - else we can directly send the supplied text.
        /// </summary>
        private bool TextNeedsTrimming(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight,
            FontStretch fontStretch, double fontSize, Brush foreground, double width)
        {
            try
            {
                Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
                FormattedText formattedText = new FormattedText(text, Thread.CurrentThread.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, fontSize, foreground);

                // Trim the string if the expected text width is greater than available width.
                //
                // Here we are using certain value for correction. This value keeps on changing
                // for different sizes and fonts. So this is a tricky way to forcefully adjust the 
                // value based on the outer container. Ideally, the correction should be measured
                // based on the size of ellipsis..
                return DoubleUtil.GreaterThan(formattedText.Width + MeasureCorrection, width);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to check if text needs trimming - {0}", text);
                // On failure the text counts as fitting, so it is shown untrimmed.
                return false;
            }
        }

        /// <summary>
        /// This event handler for tracking if the hosting container's size changes. When it changes, we need to re-trim
        /// the text, so that the amount trimmed is automatically increased/decreased. This is applicable if the container
        /// is resized externally. Without this handler, framework does not re-trim the text when the parent size is changed.
        /// </summary>
        private void OnParentSizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            // Recomputes from TextBeforeTrimming, so already trimmed output is never trimmed
            // again.
            Text = Compact(TextBeforeTrimming, TrimmingMode);
        }

        #endregion
    }
}
