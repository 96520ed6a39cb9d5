namespace Connecter.Interactivity
{
  using System;
  using System.Windows;

  public interface IDragSourceAdvisor
  {
    FrameworkElement DragSource
    {
      get;
      set;
    }

    /// <summary>
    /// Uses WPF's concrete DataObject, the same type IGalleryItemView.GetDragData returns.
    /// </summary>
    DataObject DragData
    {
      get;
    }

    // Invoked when the drag sequence concludes.
    void FinishDrag(DragDropEffects resultEffects);

    /// <summary>
    /// DragDropEffects is a flags enum, so several effects can be combined in one value.
    /// </summary>
    DragDropEffects SupportedEffects
    {
      get;
    }

    // Determines whether or not a drag can commence.
    bool CanStartDrag
    {
      get;
    }

    // Determines if this DragSource supports Drag Feedback.
    bool IsDragFeedbackSupported
    {
      get;
    }

    // Returns a visual that acts as Drag Feedback.
    FrameworkElement DragFeedback
    {
      get;
    }

    // Event fired by IDragSourceAdvisor clients to notify of its DragSource property changed.
    event EventHandler DragSourceChanged;
  }
}
