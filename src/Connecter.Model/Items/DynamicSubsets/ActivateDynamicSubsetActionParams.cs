/*
 * Carries the dynamic subset that an ActivateDynamicSubsetAction restores; set once and read-only
 * outside.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.DynamicSubsets
{
    internal class ActivateDynamicSubsetActionParams
    {
        public DynamicSubset DynamicSubset { get; private set; }

        public ActivateDynamicSubsetActionParams(DynamicSubset dynamicSubset)
        {
            DynamicSubset = dynamicSubset;
        }
    }
}
