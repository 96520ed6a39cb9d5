using System.Windows;
using System.Windows.Media;

namespace Connecter {
    /// <summary>
    /// Text style value. The With methods return changed copies and never modify the instance they
    /// are called on.
    /// </summary>
    class FontData {

        /// <summary>
        /// Shallow copy: Family and both brushes are shared references, so changing an unfrozen
        /// brush through one copy shows in the other.
        /// </summary>
        public FontData Clone() {
            return new FontData() {
                Family = Family,
                Weight = Weight,
                Background = Background,
                Foreground = Foreground,
                Size = Size,
                Style = Style,
                Strikethrough = Strikethrough,
                Underline = Underline
            };
        }

        public FontData WithForeground(Brush foreground) {
            var copy = Clone();
            copy.Foreground = foreground;
            return copy;
        }

        public FontData WithFontWeight(FontWeight weight) {
            var copy = Clone();
            copy.Weight = weight;
            return copy;
        }

        public FontData WithFontStyle(FontStyle fontStyle) {
            var copy = Clone();
            copy.Style = fontStyle;
            return copy;
        }

        public FontData WithBackground(Brush background) {
            var copy = Clone();
            copy.Background = background;
            return copy;
        }

        /// <summary>
        /// These only turn the flags on. No method here turns them off.
        /// </summary>
        public FontData WithStrikethrough() {
            var copy = Clone();
            copy.Strikethrough = true;
            return copy;
        }

        public FontData WithUnderline() {
            var copy = Clone();
            copy.Underline = true;
            return copy;
        }

        public FontFamily Family;
        public FontWeight Weight;
        public Brush Foreground;
        public Brush Background;
        public FontStyle Style;
        public double Size;
        public bool Strikethrough;
        public bool Underline;
    }
}
