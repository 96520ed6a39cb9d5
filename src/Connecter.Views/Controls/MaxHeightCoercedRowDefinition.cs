using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// A grid row whose pixel height is coerced to its MaxHeight. HeightBeforeCoersion keeps the
    /// height last asked for (by a splitter drag or a restored setting), so it can be saved even
    /// while the row shows less.
    /// </summary>
    public class MaxHeightCoercedRowDefinition : RowDefinition
    {
        static MaxHeightCoercedRowDefinition()
        {
            HeightProperty.OverrideMetadata(typeof(MaxHeightCoercedRowDefinition),
                new FrameworkPropertyMetadata(new GridLength(1d, GridUnitType.Star), null, CoerceHeight));
            MaxHeightProperty.OverrideMetadata(typeof(MaxHeightCoercedRowDefinition),
                new FrameworkPropertyMetadata(double.PositiveInfinity, (d, e) => d.CoerceValue(HeightProperty)));
        }

        public MaxHeightCoercedRowDefinition()
        {
            HeightBeforeCoersion = Height;
        }

        public GridLength HeightBeforeCoersion { get; private set; }

        private static object CoerceHeight(DependencyObject d, object baseValue)
        {
            var row = (MaxHeightCoercedRowDefinition)d;
            var height = (GridLength)baseValue;
            row.HeightBeforeCoersion = height;

            if (height.IsAbsolute && height.Value > row.MaxHeight)
                return new GridLength(row.MaxHeight, GridUnitType.Pixel);

            return height;
        }
    }
}
