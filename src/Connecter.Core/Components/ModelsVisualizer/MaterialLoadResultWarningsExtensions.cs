/*
 * Helpers for MaterialLoadResultWarnings flags: testing for any warning, for one flag or for
 * ignored files, and combining flags. AddWarning returns a new value with the bit set, so the
 * caller must keep the result.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public static class MaterialLoadResultWarningsExtensions
    {
        public static bool HasWarnings(this MaterialLoadResultWarnings target)
        {
            return target != MaterialLoadResultWarnings.None;
        }

        /// <summary>
        /// HasFlag with None as the argument returns true for every target.
        /// </summary>
        public static bool HasWarning(this MaterialLoadResultWarnings target, MaterialLoadResultWarnings warning)
        {
            return target.HasFlag(warning);
        }

        public static bool HasIgnoredFiles(this MaterialLoadResultWarnings target)
        {
            return target.HasWarning(MaterialLoadResultWarnings.HasIgnoredFiles);
        }


        public static MaterialLoadResultWarnings AddWarning(this MaterialLoadResultWarnings target, MaterialLoadResultWarnings warning)
        {
            return target | warning;
        }
    }
}
