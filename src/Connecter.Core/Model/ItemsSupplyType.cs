namespace Connecter.Model
{
  /// <summary>
  /// Specifies the source of items.
  /// </summary>
  public enum ItemsSupplyType
  {
    /// <summary>
    /// All items.
    /// </summary>
    All,

    /// <summary>
    /// Only selected items.
    /// </summary>
    Selected,

    /// <summary>
    /// Only unselected items.
    /// </summary>
    Unselected
  }
}
