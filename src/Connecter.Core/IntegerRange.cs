/*
 * Specializes Range for int and adds a shared Emtpy instance whose start and end are both
 * int.MinValue. The extension checks treat Emtpy like null, and IsNotNullOrEmpty simply negates
 * IsNullOrEmpty.
 */
namespace Connecter
{
    public class IntegerRange : Range<int>
    {
        public static readonly IntegerRange Emtpy = new IntegerRange(int.MinValue, int.MinValue);

        public IntegerRange(int stat, int end)
            : base(stat, end)
        {}
    }

    public static class IntegerRangeExtensions
    {
        public static bool IsNullOrEmpty(this IntegerRange range)
        {
            return range == null || range == IntegerRange.Emtpy;
        }

        public static bool IsNotNullOrEmpty(this IntegerRange range)
        {
            return !range.IsNullOrEmpty();
        }
    }
}
