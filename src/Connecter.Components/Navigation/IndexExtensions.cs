// Written for the build: the index helper NavigationActionsHistory calls and no part holds.
using System.Collections;

namespace Connecter.Components.Navigation
{
    internal static class IndexExtensions
    {
        /// <summary>
        /// True when the index has an element before and after it in the list (neither the first
        /// nor the last).
        /// </summary>
        public static bool IsBetweenFirstAndLastIndex(this int index, ICollection list)
        {
            return index > 0 && index < list.Count - 1;
        }
    }
}
