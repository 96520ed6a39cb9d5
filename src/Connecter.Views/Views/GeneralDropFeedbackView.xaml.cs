/*
 * Code-behind for a user control that shows drop feedback: an icon geometry, a text and an
 * operation text. They are exposed as dependency properties, so TreeViewDropFeedbackHelper can
 * bind them one-way to a drag-drop behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Connecter.Views
{
  /// <summary>
  /// Интерфейс взаимодействия для GeneralDropFeedbackView.xaml
  /// </summary>
  public partial class GeneralDropFeedbackView : UserControl
  {
    /// <summary>
    /// The icon defaults to null, meaning no geometry until a binding or setter supplies one.
    /// </summary>
    public static readonly DependencyProperty DropFeedbackIconProperty = DependencyProperty.Register("DropFeedbackIcon", typeof(Geometry), typeof(GeneralDropFeedbackView), new PropertyMetadata(null));
    public Geometry DropFeedbackIcon
    {
      get { return (Geometry)GetValue(DropFeedbackIconProperty); }
      set { SetValue(DropFeedbackIconProperty, value); }
    }

    /// <summary>
    /// The text properties default to an empty string, so reading them before they are bound gives
    /// "" rather than null.
    /// </summary>
    public static readonly DependencyProperty DropFeedbackOperationTextProperty = DependencyProperty.Register("DropFeedbackOperationText", typeof(string), typeof(GeneralDropFeedbackView), new PropertyMetadata(string.Empty));
    public string DropFeedbackOperationText
    {
      get { return (string)GetValue(DropFeedbackOperationTextProperty); }
      set { SetValue(DropFeedbackOperationTextProperty, value); }
    }

    public static readonly DependencyProperty DropFeedbackTextProperty = DependencyProperty.Register("DropFeedbackText", typeof(string), typeof(GeneralDropFeedbackView), new PropertyMetadata(string.Empty));
    public string DropFeedbackText
    {
      get { return (string)GetValue(DropFeedbackTextProperty); }
      set { SetValue(DropFeedbackTextProperty, value); }
    }

    public GeneralDropFeedbackView()
    {
      // InitializeComponent loads the control's markup and must run before any named element from
      // it is used.
      InitializeComponent();
    }
  }
}
