using System;
using System.Reflection;
using Xunit;

namespace Connecter.Tests.Views
{
    /// <summary>
    /// Text shown with inline formatting ("__underlined__", "~~struck~~") goes through the views'
    /// parsers at each indicator character. The parser is internal to the views' assembly, and its
    /// TryParse takes the views' font data, which holds WPF types; the closing marker it cuts the
    /// text at is found without them.
    /// </summary>
    public class InlineFormattingParserTests
    {
        [Fact]
        public void Three_underscores_and_nothing_after_them_have_no_closing_marker()
        {
            var type = Type.GetType("Connecter.Controls.TextBlockWithInilneFormatting.TwoConsecutiveIndicatorCharsParser, Connecter.Views", true);
            var parser = Activator.CreateInstance(type, '_', null);
            var findClosingMarker = type.GetMethod("FindLastIndicatorChar", BindingFlags.NonPublic | BindingFlags.Instance);

            // A closing marker at index 2 would leave the text between the markers a length of -1.
            Assert.Equal(-1, (int)findClosingMarker.Invoke(parser, new object[] { "___", 0 }));
            Assert.Equal(5, (int)findClosingMarker.Invoke(parser, new object[] { "__ab__ c", 0 }));
        }
    }
}
