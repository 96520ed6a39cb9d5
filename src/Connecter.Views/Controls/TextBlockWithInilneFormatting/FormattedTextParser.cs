using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Connecter.Controls.TextBlockWithInilneFormatting.TryExtractFormattedTextResult;
using static Connecter.StringUtil;
using System.Windows.Controls;
using Connecter.Common;
using System.Collections.Immutable;

namespace Connecter.Controls.TextBlockWithInilneFormatting
{
    class IndicatorChars
    {
        public const char Escape = '\\';
        public const char StartEndBoldOrItalic = '*';
        public const char Strikethrough = '~';
        public const char Underline = '_';
        public const char LinkTitleStartBracket = '[';
        public const char LinkTitleEndBracket = ']';
        public const char LinkUrlEndBrace = ')';
        public const char LinkUrlStartBrace = '(';

        public const string StartEndBoldPattern = "**";
        public const string StartEndItalicPattern = "*";
        public const string StartEndUnderlinePattern = "__";
        public const string StartEndStrikethroughPattern = "~~";
    }

    /// <summary>
    /// ShouldTryParse is the check made at a character position. TryParse then either returns a
    /// result or Failed.
    /// </summary>
    abstract class FormattedTextParser
    {
        #region Abstract methods

        public abstract Boolean ShouldTryParse(ref String originalText, Int32 charIndex);
        public abstract TryExtractFormattedTextResult TryParse(ref String originalText, Int32 charIndex, FontData fontData);

        #endregion
        #region Methods

        protected Boolean IsPrevCharEscape(ref String originalText, Int32 charIndex)
        {
            return this.IsPrevChar(ref originalText, charIndex, IndicatorChars.Escape);
        }

        protected Boolean IsNextCharEscape(ref String originalText, Int32 charIndex)
        {
            return this.IsNextChar(ref originalText, charIndex, IndicatorChars.Escape);
        }

        /// <summary>
        /// Returns false at index 0 instead of reading out of range.
        /// </summary>
        protected Boolean IsPrevChar(ref String originalText, Int32 charIndex, Char c)
        {
            Int32 prevCharIndex = charIndex - 1;
            Boolean inboundIndex = prevCharIndex > -1;
            return inboundIndex && originalText[prevCharIndex] == c;
        }

        protected Boolean IsNextChar(ref String originalText, Int32 charIndex, Char c)
        {
            Int32 nextCharIndex = charIndex + 1;
            Boolean insideOfOriginalTextLimits = nextCharIndex < originalText.Length;
            return insideOfOriginalTextLimits && originalText[nextCharIndex] == c;
        }

        #endregion
    }

    /// <summary>
    /// Turns a '#' followed by 6 to 8 letters or digits into a space, a five-space swatch filled
    /// with that colour, and an optional trailing punctuation mark.
    /// </summary>
    class ColorParser : FormattedTextParser
    {
        #region Constants

        /// <summary>
        /// Both counts include the leading '#'.
        /// </summary>
        const Int32 MinColorTextCharsCount = 7;
        const Int32 MaxColorTextCharsCount = 9;

        #endregion
        #region Overrides

        public override Boolean ShouldTryParse(ref String originalText, Int32 charIndex)
        {
            return originalText[charIndex] == '#';
        }

        public override TryExtractFormattedTextResult TryParse(ref String originalText, Int32 charIndex, FontData fontData)
        {
            Int32 colorEndIndex = -1;
            StringBuilder colorText = new StringBuilder("#");
            for (Int32 i = charIndex + 1; i < originalText.Length; i++)
            {
                Char c = originalText[i];
                if (!c.IsLetterOrDigit())
                {
                    break;
                }

                colorEndIndex = i;
                colorText.Append(c);
                // Reading stops at 8 characters after '#'. A longer run then fails because the
                // next character is not a valid terminator.
                if(colorText.Length == MaxColorTextCharsCount)
                {
                    break;
                }
            }

            if ((colorEndIndex == -1) || (colorText.Length < MinColorTextCharsCount) || !this.IsNextCharValidEndColor(ref originalText, colorEndIndex))
            {
                return TryExtractFormattedTextResult.Failed;
            }

            // Any exception while turning the text into a brush makes the result Failed.
            try
            {
                String colorTextToString = colorText.ToString();
                var color = colorTextToString.ToSolidColorBrush();
                var allFormattedTextData = new List<FormattedTextData>(3); // 3 is a heuristic
                allFormattedTextData.Add(new FormattedTextData(" ", fontData));
                allFormattedTextData.Add(new FormattedTextData("     ", fontData.WithBackground(color)));

                Boolean isSuffixChar = this.ShouldAddTrailingCharAsSuffix(ref originalText, colorEndIndex);
                if (isSuffixChar)
                {
                    allFormattedTextData.Add(new FormattedTextData(originalText[colorEndIndex + 1].ToString(), fontData));
                }

                // The consumed length includes the suffix character when one is shown. For
                // "#FF0000," that is 8.
                return TryExtractFormattedTextResult.WithColorSuffix(colorTextToString, isSuffixChar ? (colorTextToString.Length + 1) : colorTextToString.Length, fontData, allFormattedTextData);
            }
            catch (Exception)
            {
                // Just to be safe
                return TryExtractFormattedTextResult.Failed;
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Accepts the end of the text, whitespace, tab, newline, comma, dot, '?' or '!' after the
        /// colour.
        /// </summary>
        Boolean IsNextCharValidEndColor(ref String originalText, Int32 colorEndIndex)
        {
            Int32 charPosition = colorEndIndex + 1;
            if (charPosition < originalText.Length)
            {
                Char nextChar = originalText[charPosition];
                return
                    nextChar.IsWhiteSpace() ||
                    nextChar.IsTab() ||
                    nextChar.IsNewLine() ||
                    nextChar.IsComma() ||
                    nextChar.IsDot() ||
                    nextChar.IsQuestionMark() ||
                    nextChar.IsExclamationMark();
            }

            return true;
        }

        /// <summary>
        /// Only punctuation becomes a suffix. Whitespace is not consumed.
        /// </summary>
        Boolean ShouldAddTrailingCharAsSuffix(ref String originalText, Int32 colorEndIndex)
        {
            Int32 charPosition = colorEndIndex + 1;
            if (charPosition < originalText.Length)
            {
                Char nextChar = originalText[charPosition];
                return
                    nextChar.IsComma() ||
                    nextChar.IsDot() ||
                    nextChar.IsQuestionMark() ||
                    nextChar.IsExclamationMark();

            }

            return false;
        }

        #endregion
    }

    /// <summary>
    /// Parses [title](url). Once a '[' has no later ']', or a "](" has no later ')', no later
    /// position in the same text can match either. The instance therefore stops checking, so it
    /// must not be reused for another text.
    /// </summary>
    class FormattedLinkParser : FormattedTextParser
    {
        #region Datamembers

        Boolean mShouldCheck = true;

        #endregion
        #region Overrides

        public override Boolean ShouldTryParse(ref String originalText, Int32 charIndex)
        {
            return originalText[charIndex] == IndicatorChars.LinkTitleStartBracket && mShouldCheck;
        }

        public override TryExtractFormattedTextResult TryParse(ref String originalText, Int32 charIndex, FontData fontData)
        {
            // The first ']' after '[' ends the title. If that ']' or the matching ')' is escaped,
            // the attempt fails instead of searching further.
            Int32 titleClosingBraketIndex = originalText.IndexOf(IndicatorChars.LinkTitleEndBracket, charIndex);
            if (titleClosingBraketIndex == -1)
            {
                this.mShouldCheck = false;
            }
            else if (this.IsNextCharStartLinkBrace(ref originalText, titleClosingBraketIndex) && !this.IsPrevCharEscape(ref originalText, titleClosingBraketIndex))
            {
                Int32 urlOpeningBraceIndex = titleClosingBraketIndex + 1;
                Int32 urlClosingBraceIndex = originalText.IndexOf(IndicatorChars.LinkUrlEndBrace, urlOpeningBraceIndex);
                if (urlClosingBraceIndex == -1)
                {
                    this.mShouldCheck = false;
                }
                else if (!this.IsPrevCharEscape(ref originalText, urlClosingBraceIndex))
                {
                    return this.ExtractLinkTitleAndUrl(ref originalText, charIndex, titleClosingBraketIndex, urlOpeningBraceIndex, urlClosingBraceIndex, fontData);
                }
            }

            return TryExtractFormattedTextResult.Failed;
        }

        #endregion
        #region Private methods

        TryExtractFormattedTextResult ExtractLinkTitleAndUrl(ref String originalText, Int32 charIndex, Int32 titleClosingBraketIndex, Int32 urlOpeningBraceIndex, Int32 urlClosingBaceIndex, FontData fontData)
        {
            // For [Docs](x.io) at index 0: ']' is at 5, '(' at 6 and ')' at 11. The title is
            // "Docs", the URL is "x.io", 12 characters are consumed and LinkData gets 5.
            var linkTitle = originalText.Substring(charIndex + 1, titleClosingBraketIndex - charIndex - 1);
            var linkUrl = originalText.Substring(urlOpeningBraceIndex + 1, urlClosingBaceIndex - urlOpeningBraceIndex - 1);
            var linkFontData = fontData.WithForeground(TextBlockWithInlineFormattingTextParser.WebLinkBrush);
            var linkData = new LinkData(linkUrl, linkTitle.Length + 1);
            return new TryExtractFormattedTextResult(linkTitle, urlClosingBaceIndex - charIndex + 1, linkFontData, linkData, false, false, null);
        }

        Boolean IsNextCharStartLinkBrace(ref String originalText, Int32 charIndex)
        {
            return this.IsNextChar(ref originalText, charIndex, IndicatorChars.LinkUrlStartBrace);
        }

        #endregion
    }

    /// <summary>
    /// Recognises a bare URL or an inter-user message at this position and shows it in the link
    /// colour.
    /// </summary>
    class RawLinkParser : FormattedTextParser
    {
        #region Overrides

        public override Boolean ShouldTryParse(ref String originalText, Int32 charIndex)
        {
            return UrlValidator.StartsWithUrlProtocol(ref originalText, charIndex) ||
                    Components.InterUserMessaging.InterUserMessageService.StartsWithMessagePrefix(ref originalText, charIndex);
        }

        public override TryExtractFormattedTextResult TryParse(ref String originalText, Int32 charIndex, FontData fontData)
        {
            String rawUrl = null;
            if (UrlValidator.StartsWithUrlProtocol(ref originalText, charIndex))
            {
                // This could be an URL
                UrlValidator.TryGetFirstHttpUrl(ref originalText, charIndex, out rawUrl);
            }
            else if (Components.InterUserMessaging.InterUserMessageService.StartsWithMessagePrefix(ref originalText, charIndex))
            {
                // This could be an inter-user message
                Components.InterUserMessaging.InterUserMessageService.TryGetFirstMessage(ref originalText, charIndex, out rawUrl);
            }

            if (rawUrl.IsNotNullOrEmpty())
            {
                // Uses the same length + 1 convention as formatted links, while only the text's
                // own length is consumed.
                var linkData = new LinkData(rawUrl, rawUrl.Length + 1);
                var linkFontData = fontData.WithForeground(TextBlockWithInlineFormattingTextParser.WebLinkBrush);
                return TryExtractFormattedTextResult.ForNonFormattedLink(rawUrl, rawUrl.Length, linkFontData, linkData);
            }

            return TryExtractFormattedTextResult.Failed;
        }

        #endregion
    }

    /// <summary>
    /// Parses text between doubled indicator characters (for example __text__) and applies the
    /// given font change to it. A match only starts at a doubled indicator.
    /// </summary>
    class TwoConsecutiveIndicatorCharsParser : FormattedTextParser
    {
        #region Datamembers

        readonly Char mIndicatorChar;
        readonly Func<FontData, FontData> mModifyFontDataAction;
        Boolean mShouldCheck = true;

        #endregion
        #region Constructor (public)

        public TwoConsecutiveIndicatorCharsParser(Char indicatorChar, Func<FontData, FontData> modifyFontDataAction)
        {
            this.mIndicatorChar = indicatorChar;
            this.mModifyFontDataAction = modifyFontDataAction;
        }

        #endregion
        #region Overrides

        public override Boolean ShouldTryParse(ref String originalText, Int32 charIndex)
        {
            Char c = originalText[charIndex];
            return c == this.mIndicatorChar && mShouldCheck && this.IsNextChar(ref originalText, charIndex, this.mIndicatorChar);
        }

        public override TryExtractFormattedTextResult TryParse(ref String originalText, Int32 charIndex, FontData fontData)
        {
            Int32 lastIndicatorCharIndex = this.FindLastIndicatorChar(ref originalText, charIndex);
            if (lastIndicatorCharIndex == -1)
            {
                // No later start in the same text can find a closing marker either, so this
                // instance stops checking.
                this.mShouldCheck = false;
            }
            else if (this.IsPrevChar(ref originalText, lastIndicatorCharIndex, this.mIndicatorChar))
            {
                return this.ExtractText(ref originalText, charIndex, lastIndicatorCharIndex, fontData);
            }

            return TryExtractFormattedTextResult.Failed;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Skips the whole opening run of indicator characters, then returns the last character of
        /// the first closing run. In "__ab__ c" the result is 5. If nothing qualifies but the text
        /// ends with the indicator, the final index is used.
        /// </summary>
        Int32 FindLastIndicatorChar(ref String originalText, Int32 charIndex)
        {
            Int32 lastIndicatorCharIndex = -1;
            Boolean overNextIteration = false;
            for (Int32 i = charIndex + 1; i < originalText.Length; i++)
            {
                Char c = originalText[i];
                if (c == this.mIndicatorChar)
                {
                    if (!overNextIteration || this.IsNextChar(ref originalText, i, this.mIndicatorChar))
                    {
                        continue;
                    }

                    lastIndicatorCharIndex = i;
                    break;
                }

                overNextIteration = true;
            }

            if ((lastIndicatorCharIndex == -1) && overNextIteration && originalText.Last() == this.mIndicatorChar)
            {
                lastIndicatorCharIndex = originalText.Length - 1;
            }

            return lastIndicatorCharIndex;
        }

        TryExtractFormattedTextResult ExtractText(ref String originalText, Int32 charIndex, Int32 lastIndicatorCharIndex, FontData fontData)
        {
            // For "__ab__": start 2 and length 5 - 2 - 1 = 2 give "ab". Whitespace-only inner text
            // fails, so "__ __" stays literal.
            Int32 startIndex = charIndex + 2;
            Int32 length = lastIndicatorCharIndex - startIndex - 1;
            var textToParse = originalText.Substring(startIndex, length);
            if (textToParse.AreAllCharsWhiteSpace())
            {
                return TryExtractFormattedTextResult.Failed;
            }

            // The consumed length adds the two opening and two closing characters to the inner
            // text.
            return new TryExtractFormattedTextResult(textToParse, length + 4, this.mModifyFontDataAction.Invoke(fontData), null, false, false, null);
        }

        #endregion
    }
}
