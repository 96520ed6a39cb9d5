namespace Connecter
{
    /// <summary>
    /// A sort mode as the three-state value of a sorter toggle: ascending is true, descending is
    /// false, no sorting is null.
    /// </summary>
    public static class SortModeExtensions
    {
        public static bool? ToNullableBool(this SortMode sortMode)
        {
            switch (sortMode)
            {
                case SortMode.Ascending:
                    return true;
                case SortMode.Descending:
                    return false;
                default:
                    return null;
            }
        }

        public static SortMode ToSortMode(this bool? value)
        {
            if (!value.HasValue)
            {
                return SortMode.None;
            }

            return value.Value ? SortMode.Ascending : SortMode.Descending;
        }
    }
}
