/*
 * Orders zip entry view models by their Name using NaturalSortOrder.StrCmpLogicalW; any argument
 * that is not a ZipEntryViewModel makes the cast throw.
 */
using System.Collections;

namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class ZipEntriesComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var xViewModel = (ZipEntryViewModel)x;
            var yViewModel = (ZipEntryViewModel)y;
            return NaturalSortOrder.StrCmpLogicalW(xViewModel.Name, yViewModel.Name);
        }

        /// <summary>
        /// The comparer keeps no state, so one shared instance serves every sort.
        /// </summary>
        public static readonly ZipEntriesComparer Instance = new ZipEntriesComparer();
    }
}
