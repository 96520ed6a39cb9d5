using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels.Workflows
{
    /// <summary>
    /// Selection over the statuses of the workflows list, written from its callers in
    /// WorkflowsViewModel (DeselectAll and the shift-click range selection).
    /// </summary>
    internal static class WorkflowViewModelSelectionExtensions
    {
        internal static void DeselectAll(this WorkflowViewModel workflow)
        {
            foreach (var status in workflow.Statuses)
            {
                status.IsSelected = false;
            }
        }

        /// <summary>
        /// Selects the statuses from <paramref name="from"/> to <paramref name="to"/>, both included,
        /// in the order the workflows list them, and deselects the others. False when either end is
        /// not in the list.
        /// </summary>
        internal static bool SelectInRange(this IEnumerable<WorkflowViewModel> workflows, WorkflowStatusViewModel from, WorkflowStatusViewModel to)
        {
            var statuses = workflows.SelectMany(w => w.Statuses).ToList();
            var fromIndex = statuses.IndexOf(from);
            var toIndex = statuses.IndexOf(to);
            if (fromIndex < 0 || toIndex < 0)
                return false;

            var first = System.Math.Min(fromIndex, toIndex);
            var last = System.Math.Max(fromIndex, toIndex);
            for (int i = 0; i < statuses.Count; i++)
            {
                statuses[i].IsSelected = i >= first && i <= last;
            }
            return true;
        }
    }
}
