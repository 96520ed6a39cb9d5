/*
 * Turns a string with inline formatting marks into WPF inlines on a text block, replacing whatever
 * it showed before. Parse takes the block's own font as the base style, then scans the text once,
 * collecting unformatted characters in a buffer. Before each recognised piece is added, the buffer
 * is flushed as one plain run, which keeps the inlines in text order. AddResult turns a piece into
 * several runs, a hyperlink or a single run, and all of these are built by CreateRun.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Connecter.Controls.TextBlockWithInilneFormatting;

namespace Connecter.Controls
{
    /// <summary>
    /// Fills a text block with the inlines of a text written with inline formatting (written from
    /// TextBoxWithInlineFormatting, which shows its text through it, and the parsers beside it):
    /// at each character the parsers are tried in turn, the first that succeeds gives the styled
    /// piece and the number of characters it used; other characters stay plain text, and an escape
    /// character makes the next one plain.
    /// </summary>
    static class TextBlockWithInlineFormattingTextParser
    {
        /// <summary>
        /// Foreground of links, formatted ("[title](url)") or raw.
        /// </summary>
        public static readonly Brush WebLinkBrush = CreateWebLinkBrush();

        public static void Parse(TextBlock textBlock, ref String text)
        {
            textBlock.Inlines.Clear();

            // This is the base style: plain runs use it, and each parser gets it to derive the
            // styled font of its piece.
            var fontData = new FontData
            {
                Family = textBlock.FontFamily,
                Weight = textBlock.FontWeight,
                Foreground = textBlock.Foreground,
                Background = textBlock.Background,
                Style = textBlock.FontStyle,
                Size = textBlock.FontSize
            };

            // Parsers keep state about what they found in this text, so each text gets new ones.
            var parsers = new List<FormattedTextParser>
            {
                new FormattedLinkParser(),
                new RawLinkParser(),
                new ColorParser(),
                new TwoConsecutiveIndicatorCharsParser(IndicatorChars.StartEndBoldOrItalic, f => f.WithFontWeight(FontWeights.Bold)),
                new TwoConsecutiveIndicatorCharsParser(IndicatorChars.Underline, f => f.WithUnderline()),
                new TwoConsecutiveIndicatorCharsParser(IndicatorChars.Strikethrough, f => f.WithStrikethrough())
            };

            // Plain characters wait here until a parsed piece or the end of the text, so "ab"
            // followed by a piece gives one run "ab" and then the piece.
            var plainText = new StringBuilder();
            int charIndex = 0;
            while (charIndex < text.Length)
            {
                char c = text[charIndex];
                // An escape in the last position has nothing to escape, so it falls through and is
                // handled like any other character. Escape followed by x adds x and moves the
                // index by 2.
                if (c == IndicatorChars.Escape && charIndex + 1 < text.Length)
                {
                    plainText.Append(text[charIndex + 1]);
                    charIndex += 2;
                    continue;
                }

                // The result stays Failed when no parser's ShouldTryParse accepts this position,
                // which sends the character to plain text.
                TryExtractFormattedTextResult result = TryExtractFormattedTextResult.Failed;
                foreach (var parser in parsers)
                {
                    if (parser.ShouldTryParse(ref text, charIndex))
                    {
                        result = parser.TryParse(ref text, charIndex, fontData);
                        if (result.Succeeded)
                            break;
                    }
                }

                // A success that consumed no characters counts as a failure; otherwise charIndex
                // would not advance and the loop would never end.
                if (!result.Succeeded || result.ConsumedCharsCount <= 0)
                {
                    plainText.Append(c);
                    charIndex++;
                    continue;
                }

                AddRun(textBlock, plainText.ToString(), fontData);
                plainText.Clear();
                AddResult(textBlock, result);
                charIndex += result.ConsumedCharsCount;
            }

            // Flushes what is left. Because AddRun skips empty strings, an empty input leaves the
            // block with no inlines.
            AddRun(textBlock, plainText.ToString(), fontData);
        }

        private static void AddResult(TextBlock textBlock, TryExtractFormattedTextResult result)
        {
            // A result with several pieces wins over IsLink, and each piece gets its own run and
            // font.
            if (result.AllFormattedTextData != null)
            {
                foreach (var data in result.AllFormattedTextData)
                    AddRun(textBlock, data.Text, data.FontData);
            }
            else if (result.IsLink)
            {
                var link = new Hyperlink(CreateRun(result.Text, result.FontData));
                Uri uri;
                // A URL that is not an absolute URI still produces a hyperlink, but with
                // NavigateUri left unset.
                if (Uri.TryCreate(result.LinkData.Url, UriKind.Absolute, out uri))
                    link.NavigateUri = uri;
                // The hyperlink itself takes the result's foreground, matching the run inside it.
                link.Foreground = result.FontData.Foreground;
                textBlock.Inlines.Add(link);
            }
            else
            {
                AddRun(textBlock, result.Text, result.FontData);
            }
        }

        private static void AddRun(TextBlock textBlock, String text, FontData fontData)
        {
            // Skipping empty text means flushing an empty buffer adds nothing.
            if (text.Length > 0)
                textBlock.Inlines.Add(CreateRun(text, fontData));
        }

        private static Run CreateRun(String text, FontData fontData)
        {
            var run = new Run(text)
            {
                FontFamily = fontData.Family,
                FontWeight = fontData.Weight,
                FontStyle = fontData.Style,
                FontSize = fontData.Size,
                Foreground = fontData.Foreground,
                Background = fontData.Background
            };

            // Decorations are assigned only when one is set; otherwise the run keeps its default
            // decorations.
            if (fontData.Underline || fontData.Strikethrough)
            {
                var decorations = new TextDecorationCollection();
                if (fontData.Underline)
                    decorations.Add(TextDecorations.Underline);
                if (fontData.Strikethrough)
                    decorations.Add(TextDecorations.Strikethrough);
                run.TextDecorations = decorations;
            }

            return run;
        }

        private static Brush CreateWebLinkBrush()
        {
            var brush = new SolidColorBrush(Colors.DodgerBlue);
            // Freezing makes the shared static brush unchangeable, so it can be used from any
            // thread.
            brush.Freeze();
            return brush;
        }
    }
}
