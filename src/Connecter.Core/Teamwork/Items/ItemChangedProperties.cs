namespace Connecter.Teamwork.Items {
  /// <summary>
  /// Property names reported in item change events.
  /// </summary>
  public static class ItemChangedProperties {
    /// <summary>
    /// This property indicates that full path of item has been changed.
    /// </summary>
    public const string FullPath = "FullPath";
  }
}
