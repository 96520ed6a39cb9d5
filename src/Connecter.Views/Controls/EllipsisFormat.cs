using System;

namespace Connecter.Controls
{
    /// <summary>
    /// Where <see cref="TrimmingTextBlock"/> puts the ellipsis; Path and Word combine with a
    /// position.
    /// </summary>
    [Flags]
    public enum EllipsisFormat
    {
        /// <summary>Text is not trimmed.</summary>
        None = 0,
        /// <summary>The end of the text is cut.</summary>
        End = 1,
        /// <summary>The start of the text is cut.</summary>
        Start = 2,
        /// <summary>The middle of the text is cut.</summary>
        Middle = 3,
        /// <summary>Only the directory part of a path is cut; root and file name stay.</summary>
        Path = 4,
        /// <summary>The cut falls between words.</summary>
        Word = 8
    }
}
