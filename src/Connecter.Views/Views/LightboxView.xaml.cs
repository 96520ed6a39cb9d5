/*
 * Connects the lightbox view to its view model and closes it on a grid click. Each Initialize
 * overload passes its input to the DataContext only when that is an ILightboxViewModel, and does
 * nothing otherwise. A left press on the grid followed by a release runs the Close application
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;
using ILightboxViewModel = Connecter.ViewModels.Lightbox.ILightboxViewModel;
using Connecter.Components.Lightbox;
using sybelio.Presentation.WPF;

namespace Connecter.Views
{
  /// <summary>
  /// Interaction logic for LightboxView.xaml
  /// </summary>
  public partial class LightboxView : LightboxViewBase
  {
    #region Properties

    /// <summary>
    /// Set by a left press on the grid; a release closes the lightbox only after such a press.
    /// </summary>
    private bool shouldCloseLightbox;

    #endregion Properties

    public LightboxView()
    {
      InitializeComponent();
    }

    #region Methods

    public void Initialize(FilePath filePath)
    {
      if (DataContext is ILightboxViewModel)
      {
        ((ILightboxViewModel)DataContext).Initialize(filePath);
      }
    }

    /// <summary>
    /// The preview index is applied after Initialize so that it refers to the container just
    /// loaded.
    /// </summary>
    public void Initialize(IContainsPreviews obj, int previewIndex)
    {
      if (DataContext is ILightboxViewModel)
      {
        ((ILightboxViewModel)DataContext).Initialize(obj);
        ((ILightboxViewModel)DataContext).MoveCurrentPreviewTo(previewIndex);
      }
    }

    public void Initialize(ILightboxSequence sequence)
    {
      if (DataContext is ILightboxViewModel)
      {
        ((ILightboxViewModel)DataContext).Initialize(sequence);
      }
    }

    private void OnGridMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
    {
      shouldCloseLightbox = true;
    }

    private void OnGridMouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
    {
      if (shouldCloseLightbox)
      {
        // With a null target, the routed command starts at the element that holds keyboard focus.
        ApplicationCommands.Close.Execute(null, null);
      }
    }

    private void OnLightboxTooltipMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
    {
      // Marking the press handled stops handlers further along the bubbling route from receiving
      // it, unless they are registered for handled events.
      e.Handled = true;
    }

    private void OnLightboxCaptionMouseLeftButtonDownEventhandler(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    #endregion Methods
  }
}
