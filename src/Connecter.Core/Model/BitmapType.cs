/*
 * Three bitmap difference modes; DifferenceWithPercentage is the zero default.
 */
namespace Connecter.Model
{
    public enum BitmapType
    {
        DifferenceWithPercentage,
        DifferenceWithBorders,
        DifferenceOnly
    }
}
