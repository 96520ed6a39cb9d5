/*
 * Orders tag tree nodes for a sorted view. By default it sorts by name in natural order. In
 * add-new-tag mode it also pins the new-tag placeholder to the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    class TagTreeComparer : IComparer
    {
        /// <summary>
        /// Compare forwards every call to this delegate, and the IsInAddNewTagMode setter swaps it,
        /// so one comparer instance serves both modes.
        /// </summary>
        private Func<object, object, int> mCurrentCompareMethod;
        private bool mIsInAddNewTagMode;
        public bool IsInAddNewTagMode
        {
            get { return mIsInAddNewTagMode; }
            set
            {
                mIsInAddNewTagMode = value;
                if (mIsInAddNewTagMode)
                {
                    mCurrentCompareMethod = CompareDuringAddNewTagMode;
                }
                else
                {
                    mCurrentCompareMethod = CompareByName;
                }
            }
        }

        public TagTreeComparer()
        {
            mCurrentCompareMethod = CompareByName;
        }

        public int Compare(object x, object y)
        {
            return mCurrentCompareMethod(x, y);
        }

        private int CompareByName(Object x, Object y)
        {
            // Both arguments must be TagTreeNodeViewModel instances, or the cast throws
            // InvalidCastException.
            var tag1 = (TagTreeNodeViewModel)x;
            var tag2 = (TagTreeNodeViewModel)y;
            // Natural ordering compares runs of digits as numbers, so "Tag2" sorts before "Tag10".
            return NaturalSortOrder.StrCmpLogicalW(tag1.Name, tag2.Name);
        }
        private int CompareDuringAddNewTagMode(Object x, Object y)
        {
            // The placeholder comes first on either side: (placeholder, "Alpha") gives -1 and
            // ("Alpha", placeholder) gives 1.
            if (x is NewTagPlaceholderTreeNodeViewModel) return -1;
            if (y is NewTagPlaceholderTreeNodeViewModel) return 1;
            return CompareByName(x, y);
        }
    }
}
