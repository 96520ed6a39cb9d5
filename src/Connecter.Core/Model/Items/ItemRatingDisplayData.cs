/*
 * Pairs an item rating with the icon, colors and ordering priority used to display it, as a value
 * object compared by content.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using System.Windows.Media;

namespace Connecter.Model.Items
{
  public sealed class ItemRatingDisplayData : ValueObject<ItemRatingDisplayData>
  {
    public ItemRatingDisplayData(ItemRating rating, Geometry icon, Color color, Color backgroundColor, double orderingPriority)
    {
      this.Rating = rating;
      this.Color = color;
      this.Icon = icon;
      this.BackgroundColor = backgroundColor;
      this.OrderingPriority = orderingPriority;
    }

    public ItemRating Rating { get; private set; }

    public Geometry Icon { get; private set; }

    public Color Color { get; private set; }

    public Color BackgroundColor { get; private set; }

    public double OrderingPriority { get; private set; }

    /// <summary>
    /// Equality looks only at Icon, Color and BackgroundColor, so two instances with different
    /// Rating or OrderingPriority still compare equal.
    /// </summary>
    protected override bool EqualsCore(ItemRatingDisplayData other)
    {
      if (other == null) { return false; }
      return this.Icon == other.Icon && this.Color == other.Color && this.BackgroundColor == other.BackgroundColor;
    }

    protected override int GetHashCodeCore()
    {
      unchecked
      {
        // The hash mixes Icon and Color, a subset of the fields EqualsCore compares, so equal
        // instances get equal hashes; multiplying by 397 spreads the Icon hash before the XOR.
        return (this.Icon.GetHashCode() * 397) ^ this.Color.GetHashCode();
      }
    }
  }
}
