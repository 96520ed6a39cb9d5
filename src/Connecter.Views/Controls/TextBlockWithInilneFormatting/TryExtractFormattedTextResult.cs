using System;
using System.Collections.Generic;

namespace Connecter.Controls.TextBlockWithInilneFormatting
{
    /// <summary>
    /// What a <see cref="FormattedTextParser"/> found at a position: the text to show, how many
    /// characters of the original text it consumed, its style, and for links the link data. A
    /// colour is shown as several runs (<see cref="AllFormattedTextData"/>).
    /// </summary>
    class TryExtractFormattedTextResult
    {
        public static readonly TryExtractFormattedTextResult Failed = new TryExtractFormattedTextResult(null, 0, null, null, false, false, null);

        public String Text { get; private set; }

        public Int32 ConsumedCharsCount { get; private set; }

        public FontData FontData { get; private set; }

        public LinkData LinkData { get; private set; }

        public Boolean IsColor { get; private set; }

        public Boolean IsNonFormattedLink { get; private set; }

        public IList<FormattedTextData> AllFormattedTextData { get; private set; }

        public Boolean Succeeded
        {
            get { return !ReferenceEquals(this, Failed); }
        }

        public Boolean IsLink
        {
            get { return this.LinkData != null; }
        }

        public TryExtractFormattedTextResult(String text, Int32 consumedCharsCount, FontData fontData, LinkData linkData, Boolean isColor, Boolean isNonFormattedLink, IList<FormattedTextData> allFormattedTextData)
        {
            this.Text = text;
            this.ConsumedCharsCount = consumedCharsCount;
            this.FontData = fontData;
            this.LinkData = linkData;
            this.IsColor = isColor;
            this.IsNonFormattedLink = isNonFormattedLink;
            this.AllFormattedTextData = allFormattedTextData;
        }

        public static TryExtractFormattedTextResult WithColorSuffix(String colorText, Int32 consumedCharsCount, FontData fontData, IList<FormattedTextData> allFormattedTextData)
        {
            return new TryExtractFormattedTextResult(colorText, consumedCharsCount, fontData, null, true, false, allFormattedTextData);
        }

        public static TryExtractFormattedTextResult ForNonFormattedLink(String url, Int32 consumedCharsCount, FontData fontData, LinkData linkData)
        {
            return new TryExtractFormattedTextResult(url, consumedCharsCount, fontData, linkData, false, true, null);
        }
    }
}
