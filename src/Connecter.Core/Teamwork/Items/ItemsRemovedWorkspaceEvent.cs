namespace Connecter.Teamwork.Items {
  /// <summary>
  /// Event which notifies that items have been removed from model.
  /// </summary>
  public sealed class ItemsRemovedWorkspaceEvent : IWorkspaceEvent {
    /// <summary>
    /// Collection of removed items.
    /// </summary>
    public WorkspaceEventItemInfo[] Items { get; set; }

    /// <summary>
    /// Parameterless constructor leaves Items null until it is assigned.
    /// </summary>
    public ItemsRemovedWorkspaceEvent() { }

    /// <summary>
    /// The array is stored as given; a null argument leaves Items null.
    /// </summary>
    public ItemsRemovedWorkspaceEvent(WorkspaceEventItemInfo[] items) {
      Items = items;
    }
  }
}
