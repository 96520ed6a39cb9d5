using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Ordering priority for a new child: after the current last child (children with priorities
    /// 1, 2 and 5 give 6), or 1 for a tag with no children; the same rule the tags tree uses for
    /// roots.
    /// </summary>
    internal static class TagOrderingExtensions
    {
        public static double GetNextChildOrderingPriority(this Tag tag)
        {
            return tag.Children.Any() ? tag.Children.Max(c => c.OrderingPriority) + 1d : 1d;
        }
    }
}
