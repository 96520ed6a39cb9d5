/*
 * Returns 0 for an empty container and otherwise the largest Index plus one. For example, indices
 * 0, 2 and 5 give 6, so gaps are never reused.
 */
namespace Connecter.Model.Items
{
    using System;
    using System.Linq;

    public static class IDynamicSubsetsContainerExtensions
    {
        #region Public Methods

        public static int GetNextIndex(this IDynamicSubsetsContainer container)
        {
            if (!container.Any())
            {
                return 0;
            }

            return container.Max(e => e.Index) + 1;
        }

        #endregion Public Methods
    }
}
