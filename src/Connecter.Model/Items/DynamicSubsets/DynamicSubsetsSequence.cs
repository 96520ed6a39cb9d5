/*
 * Keeps dynamic subsets as a list ordered by Index and moves one of them to a new position.
 * ChangePosition rearranges the list and then calls FixupIndices. FixupIndices gives each subset
 * its list position as its index and reports the subsets whose index changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.DynamicSubsets
{
    class DynamicSubsetsSequence
    {
        private readonly List<DynamicSubset> mOrderedSubsets;

        public DynamicSubsetsSequence(IEnumerable<DynamicSubset> subsets)
        {
            // ChangePosition uses subset.Index as a list position, so indices are expected to run
            // from 0 without gaps. OrderBy keeps subsets with equal indices in their input order.
            mOrderedSubsets = subsets.OrderBy(p => p.Index).ToList();
        }

        public IEnumerable<DynamicSubsetsPositionChange> ChangePosition(DynamicSubset subset, int newIndex)
        {
            // Out-of-range targets are clamped: -2 becomes 0, and 7 with five subsets becomes 5,
            // the end.
            if (newIndex < 0)
            {
                newIndex = 0;
            }
            else if (newIndex > mOrderedSubsets.Count)
            {
                newIndex = mOrderedSubsets.Count;
            }

            // When IsNextTo holds and the target is inside the list, the two entries trade places,
            // and the entry at the target moves to slot subset.Index.
            if (subset.Index.IsNextTo(newIndex) && newIndex < mOrderedSubsets.Count)
            {
                DynamicSubset temp = mOrderedSubsets[newIndex];

                mOrderedSubsets[newIndex] = subset;
                mOrderedSubsets[subset.Index] = temp;
            }
            else
            {
                // Example with subsets at 0 to 3, moving index 1 to 3 when IsNextTo is false:
                // after RemoveAt the list has three entries and the insert lands at Min(3, 3) = 3.
                // The order becomes 0, 2, 3, 1, and FixupIndices reports three changes.
                mOrderedSubsets.RemoveAt(subset.Index);
                mOrderedSubsets.Insert(Math.Min(newIndex, mOrderedSubsets.Count), subset);
            }

            return FixupIndices();
        }

        public IEnumerable<DynamicSubsetsPositionChange> FixupIndices()
        {
            List<DynamicSubsetsPositionChange> result = new List<DynamicSubsetsPositionChange>();
            
            for (int i = 0; i < mOrderedSubsets.Count; i++)
            {
                DynamicSubset subset = mOrderedSubsets[i];

                if (subset.Index != i)
                {
                    // Each change records the old index. A subset with a negative index is
                    // renumbered but not reported.
                    if (subset.Index >= 0)
                    {
                        result.Add(new DynamicSubsetsPositionChange(subset, subset.Index));
                    }
                    
                    subset.ChangeIndex(i);
                }
            }

            return result;
        }
    }

    class DynamicSubsetsPositionChange
    {
        public DynamicSubset DynamicSubset { get; private set; }
        public int Index { get; private set; }

        public DynamicSubsetsPositionChange(DynamicSubset dynamicSubset, int index)
        {
            DynamicSubset = dynamicSubset;
            Index = index;
        }
    }
}
