using System;

namespace Connecter.Controls.TextBlockWithInilneFormatting
{
    /// <summary>
    /// The address a parsed link opens, and the length the parsers give it: the shown text's
    /// length plus one.
    /// </summary>
    class LinkData
    {
        public String Url { get; private set; }

        public Int32 Length { get; private set; }

        public LinkData(String url, Int32 length)
        {
            this.Url = url;
            this.Length = length;
        }
    }
}
