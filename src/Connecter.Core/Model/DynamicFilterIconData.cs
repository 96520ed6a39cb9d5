/*
 * Value object that holds an icon geometry with a foreground and a background colour; equality
 * compares all three members.
 */
using System.Windows.Media;
using sybelio;

namespace Connecter.Model
{
    public sealed class DynamicFilterIconData : ValueObject<DynamicFilterIconData>
    {
        public Geometry Icon { get; private set; }
        public Color Color { get; private set; }
        public Color BackgroundColor { get; private set; }

        public DynamicFilterIconData(Geometry icon, Color color, Color backgroundColor)
        {
            this.Icon = icon;
            this.Color = color;
            this.BackgroundColor = backgroundColor;
        }

        protected override bool EqualsCore(DynamicFilterIconData other)
        {
            return !(other == null)
              && Icon == other.Icon
              && Color == other.Color
              && BackgroundColor == other.BackgroundColor;
        }

        protected override int GetHashCodeCore()
        {
            // BackgroundColor is left out of the hash, so icons that differ only in background
            // share a hash code, while equal icons still always hash alike.
            return Icon.GetHashCode() * 397 ^ Color.GetHashCode();
        }
    }
}
