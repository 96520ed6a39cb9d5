/*
 * Carries the subset to rename and its new name into RenameDynamicSubsetAction. Both values are
 * set once in the constructor and are read-only afterwards.
 */
#region Using Directives

using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class RenameDynamicSubsetActionParams
  {
    #region Construction

    public RenameDynamicSubsetActionParams(DynamicSubset dynamicSubset, string newName)
    {
      DynamicSubset = dynamicSubset;
      NewName = newName;
    }

    #endregion

    #region Properties

    public DynamicSubset DynamicSubset { get; private set; }
    public string NewName { get; private set; }

    #endregion
  }
}
