/*
 * Sorts process view models by Name in natural order, so 'proc2' comes before 'proc10'; both
 * arguments must be ProcessViewModel.
 */
using System.Collections;

namespace Connecter.ViewModels.ProcessManager {
    internal class ProcessesComparer : IComparer {
        public int Compare(object x, object y)
        {
            var left = (ProcessViewModel)x;
            var right = (ProcessViewModel)y;
            
            return NaturalSortOrder.StrCmpLogicalW(left.Name, right.Name);
        }
    }
}
