using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// extension methods for <see cref="IVersionDetails"/>
    /// </summary>
    public static class IVersionDetailsExtensions
    {
        /// <summary>
        /// Checks the statuses contains the given status
        /// </summary>
        public static bool HasStatus(this IVersionDetails versionDetails, Status status)
        {
            // Throws when Statuses is null.
            return versionDetails.Statuses.Any(s => s == status);
        }

        /// <summary>
        /// Checks the statuses contains any of the given statuses
        /// </summary>
        public static bool HasAnyStatusOf(this IVersionDetails versionDetails, IEnumerable<Status> statuses)
        {
            return versionDetails.Statuses.ContainsAnyElementsFrom(statuses);
        }
    }
}
