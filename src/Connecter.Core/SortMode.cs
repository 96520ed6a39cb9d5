namespace Connecter
{
    /// <summary>
    /// None is the default (zero) value.
    /// </summary>
    public enum SortMode { None, Ascending, Descending }
}
