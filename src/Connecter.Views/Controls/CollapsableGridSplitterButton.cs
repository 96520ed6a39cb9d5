/*
 * A button that carries three bindable dependency properties, IsShown, IsCollapsed and
 * Orientation, with defaults false, false and Horizontal. It adds no behaviour of its own, so
 * styles, templates or bindings must read these values.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
  public class CollapsableGridSplitterButton : Button
  {
    public static readonly DependencyProperty IsShownProperty = DependencyProperty.Register("IsShown", typeof(bool), typeof(CollapsableGridSplitterButton), new PropertyMetadata(false));
    public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(CollapsableGridSplitterButton), new PropertyMetadata(false));
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(CollapsableGridSplitterButton), new PropertyMetadata(Orientation.Horizontal));

    /// <summary>
    /// These wrappers only forward to GetValue and SetValue; WPF bindings and styles use the
    /// dependency properties directly, so logic added here would be skipped.
    /// </summary>
    public bool IsShown
    {
      get { return (bool)GetValue(IsShownProperty); }
      set { SetValue(IsShownProperty, value); }
    }

    public bool IsCollapsed
    {
      get { return (bool)GetValue(IsCollapsedProperty); }
      set { SetValue(IsCollapsedProperty, value); }
    }

    public Orientation Orientation
    {
      get { return (Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }
  }
}
