using System;

namespace Connecter.Controls.TextBlockWithInilneFormatting
{
    /// <summary>
    /// One run of text with the style it is shown in.
    /// </summary>
    class FormattedTextData
    {
        public String Text { get; private set; }

        public FontData FontData { get; private set; }

        public FormattedTextData(String text, FontData fontData)
        {
            this.Text = text;
            this.FontData = fontData;
        }
    }
}
