/*
 * Extension methods that describe where a tag sits in its hierarchy.
 */
using System;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class TagExtensions
    {
        public static string GetFullName(this ITag tag, string separator = " > ")
        {
            // Reverses AncestorsAndSelf before joining. If that sequence yields Chair and then
            // Furniture, the result is "Furniture > Chair".
            var ancestorsNames = from a in tag.AncestorsAndSelf().Reverse() select a.Name;
            return string.Join(separator, ancestorsNames);
        }

        public static bool IsDescendantOf(this ITag tag, ITag parent)
        {
            return parent.Descendants().Contains(tag);
        }
    }
}
