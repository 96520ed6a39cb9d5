// Written for the build: the list helper MatchPatternBuilder calls and no part holds.
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
    internal static class ListExtensions
    {
        /// <summary>
        /// Drops the first element, so the token lists step on together.
        /// </summary>
        public static void RemoveFirst<T>(this List<T> list)
        {
            list.RemoveAt(0);
        }
    }
}
