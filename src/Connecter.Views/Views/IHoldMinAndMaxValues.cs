namespace Connecter.Views
{
  /// <summary>
  /// Defines interface for classes that holds minimum and maximum values.
  /// </summary>
  internal interface IHoldMinAndMaxValues
  {
    /// <summary>
    /// Represents minimum values within a range.
    /// </summary>
    object MinValue
    {
      // Both bounds are typed as object, so callers must check their runtime types before
      // comparing them.
      get;
      set;
    }

    /// <summary>
    /// Represents maximum values within a range.
    /// </summary>
    object MaxValue
    {
      get;
      set;
    }
  }
}
