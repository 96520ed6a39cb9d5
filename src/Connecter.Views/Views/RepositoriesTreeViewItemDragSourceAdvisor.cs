/*
 * Drag-source advisor for one repository node. It reads the node's view model to build the drag
 * data, to decide whether a drag may start, and to label the drag feedback. Assigning DragSource
 * raises DragSourceChanged, which the drag-drop behaviors subscribe to in order to hook or unhook
 * the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using Connecter.Interactivity;

namespace Connecter.Views
{
  class RepositoriesTreeViewItemDragSourceAdvisor : Freezable, IDragSourceAdvisor
    {
    #region Public events
    public event EventHandler DragSourceChanged;
    #endregion

    #region Public properties
    public DataObject DragData
    {
      // A new data object is built on each read from the node's current repository.
      get { return DataObjectService.CreateDataObjectForRepository( mView.ViewModel.Repository ); }
    }

    public FrameworkElement DragSource
    {
      get { return mDragSource; }
      set
      {
        // Raises DragSourceChanged on each assignment, even when the value is the same.
        mDragSource = value;
        OnDragSourceChanged();
      }
    }

    public DragDropEffects SupportedEffects
    {
      get { return DragDropEffects.All; }
    }

    public bool CanStartDrag
    {
      get { return mView.ViewModel.CanStartDrag; }
    }

    public bool IsDragFeedbackSupported
    {
      get { return true; }
    }

    public FrameworkElement DragFeedback
    {
      get { return GetDragFeedbackElement(); }
    }
    #endregion

    #region Constructors
    public RepositoriesTreeViewItemDragSourceAdvisor(RepositoriesTreeViewItem view)
    {
      mView = view;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Takes no action after the drag, whatever effects the drop reported.
    /// </summary>
    public void FinishDrag(DragDropEffects resultEffects)
    {
    }
    #endregion

    #region Freezable internal methods

    /// <summary>
    /// The copy gets the same node but a null DragSource, because the element is not carried over.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new RepositoriesTreeViewItemDragSourceAdvisor( mView );
    }

    #endregion

    #region Private routines

    private readonly RepositoriesTreeViewItem mView;
    FrameworkElement mDragSource;

    /// <summary>
    /// Built anew on each read. The 12 by 12 icon has a left margin of 10 and so ends at 22, and
    /// the name's left margin of 27 starts the text 5 px past it, both placed in one grid.
    /// </summary>
    private FrameworkElement GetDragFeedbackElement()
    {
      var icon = new Path()
      {
        Data = msNonRootRepositoryIconGeometry,
        Width = 12,
        Height = 12,
        Fill = msRepositoryIconBrush,
        Stretch = Stretch.Uniform,
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(10, 2, 0, 2)
      };

      var repositoryName = new TextBlock()
      {
        Text = mView.ViewModel.Repository.Name.Value,
        FontSize = 11,
        Margin = new Thickness(27, 2, 10, 2),
        Foreground = Brushes.LightGray,
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
      };

      var grid = new Grid()
      {
        Margin = new Thickness(15, 0, 0, 0),
        Background = msDropFeedbackBackgroundBrush
      };
      grid.Children.Add(icon);
      grid.Children.Add(repositoryName);

      return grid;
    }

    private void OnDragSourceChanged()
    {
      if (DragSourceChanged != null)
      {
        DragSourceChanged( this, EventArgs.Empty );
      }
    }

    /// <summary>
    /// The resources are looked up once, at first use of the type. A missing key leaves the
    /// matching field null.
    /// </summary>
    static RepositoriesTreeViewItemDragSourceAdvisor()
    {
      msRepositoryIconBrush = Application.Current.TryFindResource( "RepositoryIconBrush" ) as Brush;
      msDropFeedbackBackgroundBrush = Application.Current.TryFindResource( "GeneralDropFeedbackViewBackgroundBrush" ) as Brush;
      msNonRootRepositoryIconGeometry = Application.Current.TryFindResource( "NonRootRepositoryIconGeometry" ) as Geometry;
    }

    private static readonly Brush msRepositoryIconBrush;
    private static readonly Brush msDropFeedbackBackgroundBrush;
    private static readonly Geometry msNonRootRepositoryIconGeometry;
    #endregion
    }
}
