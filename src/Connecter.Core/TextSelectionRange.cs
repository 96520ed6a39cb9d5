namespace Connecter
{
    /// <summary>
    /// The part of a text to select: Length characters from FromIndex. None selects nothing.
    /// </summary>
    public class TextSelectionRange
    {
        public static readonly TextSelectionRange None = new TextSelectionRange(0, 0);

        public static TextSelectionRange WholeText(string text)
        {
            return new TextSelectionRange(0, text == null ? 0 : text.Length);
        }

        public int FromIndex { get; private set; }

        public int Length { get; private set; }

        public TextSelectionRange(int start, int length)
        {
            FromIndex = start;
            Length = length;
        }
    }

    public static class TextSelectionRangeExtensions
    {
        public static bool IsNullOrNone(this TextSelectionRange range)
        {
            return range == null || ReferenceEquals(range, TextSelectionRange.None);
        }

        public static bool IsNotNullOrNone(this TextSelectionRange range)
        {
            return !range.IsNullOrNone();
        }
    }
}
