/*
 * Lets a gallery item supply its drag data and the element shown as drag feedback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
  public interface IGalleryItemView
  {
    DataObject GetDragData();
    FrameworkElement GetDragFeedbackElement();
  }
}
