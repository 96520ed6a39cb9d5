namespace Connecter.Teamwork.Items {
  /// <summary>
  /// Event which notifies that there is new items added to model.
  /// </summary>
  public sealed class ItemsAddedWorkspaceEvent : IWorkspaceEvent {
    /// <summary>
    /// Collection of added items.
    /// </summary>
    public WorkspaceEventItemInfo[] Items { get; set; }

    /// <summary>
    /// Parameterless constructor leaves Items null; it lets the event be created empty and filled
    /// through its setters.
    /// </summary>
    public ItemsAddedWorkspaceEvent() { }

    /// <summary>
    /// Wraps a single item in a one-element array, so handlers always read Items as an array.
    /// </summary>
    public ItemsAddedWorkspaceEvent(WorkspaceEventItemInfo item)
      : this(new WorkspaceEventItemInfo[] { item }) { }

    /// <summary>
    /// The array is stored as given, not copied, so later changes by the caller show through Items.
    /// </summary>
    public ItemsAddedWorkspaceEvent(WorkspaceEventItemInfo[] items) {
      Items = items;
    }
  }
}
