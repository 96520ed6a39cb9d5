/*
 * Holds the single subset that UpdateSubsetSourceAction refreshes from the current state. The
 * subset is fixed at construction.
 */
#region Using Directives

using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class UpdateSubsetSourceActionParams
  {
    #region Construction

    public UpdateSubsetSourceActionParams(DynamicSubset dynamicSubset)
    {
      DynamicSubset = dynamicSubset;
    }

    #endregion

    #region Properties

    public DynamicSubset DynamicSubset { get; private set; }

    #endregion
  }
}
