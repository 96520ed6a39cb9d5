/*
 * Numeric ordering priorities for three subfilter kinds, spaced ten apart.
 */
namespace Connecter.Model.ItemsFilters
{
    internal static class SubfiltersOrderingPriorities
    {
        public const double ByMaxVersion = 10.0;
        public const double ByRevitVersion = 20.0;
        public const double ByRenderer = 30.0;
    }
}
