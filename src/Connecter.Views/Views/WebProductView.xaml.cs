/*
 * Code-behind for a view that loads the view model's thumbnail on load, releases it on unload, and
 * acts as a drop target. On load it reads the view model from the DataContext and attaches a
 * drag-drop behavior. That behavior's advisor runs two local commands when a drag enters or
 * leaves, and its drop completion is bound to the view model's CompleteDropCommand. Entering drop
 * mode places a plus-sign overlay on the PART_WholeThumbGrid grid, and leaving removes it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Connecter.Interactivity;
using Connecter.ViewModels;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
  /// <summary>
  /// Interaction logic for WebProductView.xaml
  /// </summary>
  public partial class WebProductView : AdornedWebProductView
  {
    IWebProductViewModel mViewModel;
    WebProductDragDropBehavior mDragDropBehavior;
    Brush mAcceptingDropVisualsBrush;
    /// <summary>
    /// Holds the most recently created overlay so that OnIsNotAcceptingDrop removes that same
    /// instance.
    /// </summary>
    FrameworkElement mAcceptingDropIcon;
    /// <summary>
    /// Looked up by name on load; if it is null, no overlay is ever shown.
    /// </summary>
    Grid mWholeThumbGrid;
    DelegateCommand mEnterDropModeCommand;
    DelegateCommand mLeaveDropModeCommand;

    public WebProductView()
    {
      InitializeComponent();

      // Both commands can always execute; they only add or remove the overlay.
      mEnterDropModeCommand = new DelegateCommand(EnterDropModeAction, CanEnterDropMode);
      mLeaveDropModeCommand = new DelegateCommand(LeaveDropModeAction, CanLeaveDropMode);

      // Frozen so that this one unmodifiable dark-gray brush can be shared by every overlay's
      // bars.
      mAcceptingDropVisualsBrush = new SolidColorBrush(Color.FromRgb(81, 81, 81));
      mAcceptingDropVisualsBrush.Freeze();
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();
      // When the DataContext is not an IWebProductViewModel, thumbnail loading is skipped but the
      // drop behavior is still attached.
      mViewModel = DataContext as Connecter.ViewModels.IWebProductViewModel;
      if (mViewModel != null)
      {
        mViewModel.LoadThumbnail();
      }
      AttachDragDropBehavior();
      mWholeThumbGrid = VisualTreeUtil.FindChild<Grid>(this, "PART_WholeThumbGrid");
    }

    /// <summary>
    /// Undoes OnLoaded: it detaches the drag-drop behavior, unloads the thumbnail and drops the
    /// view model reference.
    /// </summary>
    protected override void OnUnloaded()
    {
      if (mDragDropBehavior != null)
      {
        mDragDropBehavior.Detach();
      }
      if (mViewModel != null)
      {
        mViewModel.UnloadThumbnail();
        mViewModel = null;
      }
    }

    #region Commands

    void EnterDropModeAction()
    {
      OnIsAcceptingDrop();
    }

    bool CanEnterDropMode()
    {
      return true;
    }

    void LeaveDropModeAction()
    {
      OnIsNotAcceptingDrop();
    }

    bool CanLeaveDropMode()
    {
      return true;
    }

    #endregion // Commands

    #region Private Helpers

    void AttachDragDropBehavior()
    {
      DropTargetAdvisor advisor = new DropTargetAdvisor();
      advisor.EnterDropMode = mEnterDropModeCommand;
      advisor.LeaveDropMode = mLeaveDropModeCommand;
      // The source is the DataContext at attach time, so CompleteDropCommand is read from that
      // object even if the DataContext changes later.
      var binding = new Binding("CompleteDropCommand")
      {
        Source = DataContext,
        Mode = BindingMode.OneWay
      };
      BindingOperations.SetBinding(advisor, DropTargetAdvisor.CompleteDropProperty, binding);

      // Attach behaviors.
      WebProductDragDropBehavior behavior = new WebProductDragDropBehavior();
      behavior.DropTargetAdvisor = advisor;
      behavior.Attach(this);
      // Kept so that OnUnloaded can detach it.
      mDragDropBehavior = behavior;
    }

    void OnIsAcceptingDrop()
    {
      // A fresh overlay is built on each enter and added only if the grid was found.
      mAcceptingDropIcon = CreateAcceptingDropVisual();
      if (mWholeThumbGrid != null)
      {
        mWholeThumbGrid.Children.Add(mAcceptingDropIcon);
      }
    }

    void OnIsNotAcceptingDrop()
    {
      // Does nothing when no overlay was created or the grid was not found.
      if (mAcceptingDropIcon != null && mWholeThumbGrid != null)
      {
        mWholeThumbGrid.Children.Remove(mAcceptingDropIcon);
      }
    }

    /// <summary>
    /// Builds a 0.9-opacity white square stretched over the cell, with an 18×4 bar and a 4×18 bar
    /// centered on it to form a plus sign.
    /// </summary>
    FrameworkElement CreateAcceptingDropVisual()
    {
      var square = new Rectangle
      {
        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
        Fill = Brushes.White,
        Opacity = 0.9,
      };

      var acceptRectangle = new Rectangle
      {
        Width = 18,
        Height = 4,
        Fill = mAcceptingDropVisualsBrush,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalAlignment = System.Windows.VerticalAlignment.Center
      };

      var accept2Rectangle = new Rectangle
      {
        Width = 4,
        Height = 18,
        Fill = mAcceptingDropVisualsBrush,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalAlignment = System.Windows.VerticalAlignment.Center
      };

      // Not hit-testable, so mouse and drag input pass through the overlay to the elements beneath
      // it.
      var grid = new Grid() { IsHitTestVisible = false };
      grid.Children.Add(square);
      grid.Children.Add(acceptRectangle);
      grid.Children.Add(accept2Rectangle);

      return grid;
    }

    #endregion // Private Helpers
  }
}
