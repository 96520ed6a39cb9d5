namespace Connecter.Controls
{
  /// <summary>
  /// DoNotFit is value zero, so default(ContentFitMode) leaves content unresized.
  /// </summary>
  public enum ContentFitMode
  {
    /// <summary>
    /// Do not resize content.
    /// </summary>
    DoNotFit,
    /// <summary>
    /// Resize content if it does not fit into available space.
    /// </summary>
    Fit,
    /// <summary>
    /// Resize content if it is greater than available space.
    /// </summary>
    FitOnlyLarge,
  }
}
