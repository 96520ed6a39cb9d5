/*
 * Orders setting view models for the sorted settings view.
 */
using System.Collections.Generic;
using System.Collections;

namespace Connecter.ViewModels
{
    class SettingViewModelComparer : IComparer
    {
        /// <summary>
        /// A lower OrderingPriority sorts first, so priority 1 comes before 2. Equal priorities
        /// fall back to a natural comparison of titles, so "Size 2" comes before "Size 10". Objects
        /// that are not setting view models make the casts throw.
        /// </summary>
        public int Compare(object x, object y)
        {
            var vmX = (SettingViewModelBase)x;
            var vmY = (SettingViewModelBase)y;

            if (vmX.OrderingPriority > vmY.OrderingPriority)
                return 1;
            if (vmX.OrderingPriority < vmY.OrderingPriority)
                return -1;
            return NaturalSortOrder.StrCmpLogicalW(vmX.Title, vmY.Title);
        }
    }
}
