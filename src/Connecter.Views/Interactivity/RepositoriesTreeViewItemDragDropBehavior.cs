/*
 * Per-item drag and drop behavior for one repository node. It hooks its advisors' elements the
 * same way as the tree-level behavior, tracks the mouse press to pick the element to drag, and
 * handles drop events only when their sender is the node it was built for. While a drag hovers
 * over that node, it fills three bindable feedback properties (icon, operation word and repository
 * name), shows an insertion adorner inside the node, and may start a timer to expand it. Leaving
 * or dropping resets the press state and removes the adorner, so the next hover builds a new one.
 * Unlike the tree behavior, it keeps no record of which element it hooked.
 */
using Connecter.ViewModels;
using Connecter.Model.BusinessObjects;
using System.Windows;
using System.Windows.Input;
using System;
using System.Windows.Media;
using Connecter.Views;
using Connecter.Controls;
using System.Windows.Documents;
using System.Windows.Controls;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.Interactivity
{
  public class RepositoriesTreeViewItemDragDropBehavior : TreeViewDragDropBehaviorBase
  {
    /// <summary>
    /// The item is used to recognize this node as the sender of drag events, to read its repository
    /// and to place the adorner.
    /// </summary>
    public RepositoriesTreeViewItemDragDropBehavior(RepositoriesTreeViewItem treeViewItem)
    {
      mTreeViewItem = treeViewItem;
    }
    /// <summary>
    /// The three feedback properties are set by UpdateDropFeedbackInfo on each enter and over. The
    /// icon is cleared again when the adorner is removed.
    /// </summary>
    public static readonly DependencyProperty DropFeedbackIconProperty =
      DependencyProperty.Register(nameof(DropFeedbackIcon), typeof(Geometry), typeof(RepositoriesTreeViewItemDragDropBehavior),
        new PropertyMetadata(null));

    public static readonly DependencyProperty DropFeedbackOperationTextProperty =
      DependencyProperty.Register(nameof(DropFeedbackOperationText), typeof(string), typeof(RepositoriesTreeViewItemDragDropBehavior),
        new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DropFeedbackTextProperty =
      DependencyProperty.Register(nameof(DropFeedbackText), typeof(string), typeof(RepositoriesTreeViewItemDragDropBehavior),
        new PropertyMetadata(string.Empty));

    public Geometry DropFeedbackIcon
    {
      get { return (Geometry)GetValue( DropFeedbackIconProperty ); }
      set { SetValue( DropFeedbackIconProperty, value ); }
    }

    public string DropFeedbackOperationText
    {
      get { return (string)GetValue( DropFeedbackOperationTextProperty ); }
      set { SetValue( DropFeedbackOperationTextProperty, value ); }
    }

    public string DropFeedbackText
    {
      get { return (string)GetValue( DropFeedbackTextProperty ); }
      set { SetValue( DropFeedbackTextProperty, value ); }
    }

    public static readonly DependencyProperty DragSourceAdvisorProperty =
      DependencyProperty.Register(nameof(DragSourceAdvisor), typeof(IDragSourceAdvisor), typeof(RepositoriesTreeViewItemDragDropBehavior), new PropertyMetadata( OnDragSourceAdvisorChanged ));

    public override IDragSourceAdvisor DragSourceAdvisor
    {
      get { return (IDragSourceAdvisor)GetValue( DragSourceAdvisorProperty ); }
      set { SetValue( DragSourceAdvisorProperty, value ); }
    }

    /// <summary>
    /// Same steps as the tree-level behavior: unhook the old advisor's element, then check or fill
    /// the new advisor's element depending on UseCustomDragSource, hook it, and subscribe last.
    /// </summary>
    private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      if ( args.OldValue == args.NewValue )
      {
        return;
      }

      var behavior = d as RepositoriesTreeViewItemDragDropBehavior;

      if ( args.OldValue != null )
      {
        var oldAdvisor = args.OldValue as IDragSourceAdvisor;
        if ( oldAdvisor.DragSource != null )
        {
          behavior.DetachDragEvents( oldAdvisor.DragSource );
        }

        oldAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
      }

      if ( args.NewValue != null )
      {
        var newAdvisor = args.NewValue as IDragSourceAdvisor;

        if ( !behavior.UseCustomDragSource )
        {
          if ( newAdvisor.DragSource != null )
          {
            throw new ArgumentException( "if not using custom drag source, one should not be set" );
          }

          if ( behavior.AssociatedObject != null )
          {
            newAdvisor.DragSource = behavior.AssociatedObject;
            behavior.AttachDragEvents( newAdvisor.DragSource );
          }
        }
        else
        {
          if ( newAdvisor.DragSource != null )
          {
            behavior.AttachDragEvents( newAdvisor.DragSource );
          }
        }

        newAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
      }
    }

    /// <summary>
    /// A non-null source is hooked after the same custom-flag check that runs on an advisor change.
    /// Otherwise DetachDragEvents receives the advisor's current source.
    /// </summary>
    private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
    {
      var advisor = sender as IDragSourceAdvisor;

      if ( advisor.DragSource != null )
      {
        if ( (UseCustomDragSource == false)
             && (advisor.DragSource != AssociatedObject) )
        {
          throw new ArgumentException( "if not using custom drag source, one should not be set" );
        }
        AttachDragEvents( advisor.DragSource );
      }
      else
      {
        DetachDragEvents( advisor.DragSource );
      }
    }

    public override bool UseCustomDragSource
    {
      get { return (bool)GetValue( UseCustomDragSourceProperty ); }
      set { SetValue( UseCustomDragSourceProperty, value ); }
    }

    public static readonly DependencyProperty UseCustomDragSourceProperty =
      DependencyProperty.Register(nameof(UseCustomDragSource), typeof(bool), typeof(RepositoriesTreeViewItemDragDropBehavior));

    public static readonly DependencyProperty DropTargetAdvisorProperty =
      DependencyProperty.Register(nameof(DropTargetAdvisor), typeof(IDropTargetAdvisor), typeof(RepositoriesTreeViewItemDragDropBehavior), new PropertyMetadata( OnDropTargetAdvisorChanged ));

    public override IDropTargetAdvisor DropTargetAdvisor
    {
      get { return (IDropTargetAdvisor)GetValue( DropTargetAdvisorProperty ); }
      set { SetValue( DropTargetAdvisorProperty, value ); }
    }

    /// <summary>
    /// Drop-side twin of OnDragSourceAdvisorChanged. Without UseCustomDropTarget, the attached
    /// element becomes the target and its DataContext is handed to both feedback elements before
    /// hooking.
    /// </summary>
    private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      if ( args.OldValue == args.NewValue )
      {
        return;
      }

      var behavior = d as RepositoriesTreeViewItemDragDropBehavior;

      if ( args.OldValue != null )
      {
        var oldAdvisor = args.OldValue as IDropTargetAdvisor;
        if ( oldAdvisor.DropTarget != null )
        {
          behavior.DetachDropEvents( oldAdvisor.DropTarget );
        }

        oldAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
      }

      if ( args.NewValue != null )
      {
        var newAdvisor = args.NewValue as IDropTargetAdvisor;

        if ( !behavior.UseCustomDropTarget )
        {
          if ( newAdvisor.DropTarget != null )
          {
            throw new ArgumentException( "if not using custom drop target, one should not be set" );
          }

          if ( behavior.AssociatedObject != null )
          {
            newAdvisor.DropTarget = behavior.AssociatedObject;
            if ( newAdvisor.DropFeedbackForInvalidData != null )
            {
              newAdvisor.DropFeedbackForInvalidData.DataContext = behavior.AssociatedObject.DataContext;
            };
            if ( newAdvisor.DropFeedbackForValidData != null )
            {
              newAdvisor.DropFeedbackForValidData.DataContext = behavior.AssociatedObject.DataContext;
            }
            behavior.AttachDropEvents( newAdvisor.DropTarget );
          }
        }
        else
        {
          if ( newAdvisor.DropTarget != null )
          {
            behavior.AttachDropEvents( newAdvisor.DropTarget );
          }
        }

        newAdvisor.DropTargetChanged += behavior.OnDropAdvisorDropTargetChanged;
      }
    }

    private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
    {
      var advisor = sender as IDropTargetAdvisor;

      if ( advisor.DropTarget != null )
      {
        if ( (UseCustomDropTarget == false)
             && (advisor.DropTarget != AssociatedObject) )
        {
          throw new ArgumentException( "if not using custom drop target, one should not be set" );
        }
        AttachDropEvents( advisor.DropTarget );
      }
      else
      {
        DetachDropEvents( advisor.DropTarget );
      }
    }

    public override bool UseCustomDropTarget
    {
      get { return (bool)GetValue( UseCustomDropTargetProperty ); }
      set { SetValue( UseCustomDropTargetProperty, value ); }
    }

    public static readonly DependencyProperty UseCustomDropTargetProperty =
      DependencyProperty.Register(nameof(UseCustomDropTarget), typeof(bool), typeof(RepositoriesTreeViewItemDragDropBehavior));

    protected override Cursor OverrideCursor
    {
      get { return Cursors.Hand; }
    }

    #region Drag source methods

    /// <summary>
    /// Double clicks, and presses on the ItemsPresenter that holds the node's child items, don't
    /// arm a drag. Otherwise the press point is stored relative to the pressed element so later
    /// moves can be measured against it.
    /// </summary>
    protected override void OnDragSourcePreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      if ( (e.ClickCount > 1) || e.Source is ItemsPresenter )
      {
        return;
      }

      mIsMouseLeftButtonDown = true;
      mStartPoint = e.GetPosition(e.Source as IInputElement);
    }

    protected override void OnDragSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      base.OnDragSourcePreviewMouseLeftButtonUp(sender, e);
      mIsMouseLeftButtonDown = false;
    }

    protected override void OnDragSourcePreviewMouseMove(object sender, MouseEventArgs e)
    {
      base.OnDragSourcePreviewMouseMove(sender, e);

      // A null mDraggedElt means no element has been picked yet, so only the first qualifying move
      // sets it and the drag start point.
      if ( mDraggedElt == null && mIsMouseLeftButtonDown )
      {
        var curPosition = e.GetPosition((IInputElement)e.Source);
        // Squared distance from the press point. A 3 px move gives 9 and picks the element; a 1 px
        // move gives 1 and a 5 px move gives 25, and neither picks it. So only positions between 1
        // and about 4.5 px from the press qualify.
        var diff = (curPosition - mStartPoint).LengthSquared;
        if ( diff > 1 && diff < 20 )
        {
          mDraggedElt = (UIElement)e.Source;
          mDragStartPoint = curPosition;
        }
      }
    }

    #endregion

    #region Drop target methods

    /// <summary>
    /// Acts only when this node is the sender. A drag of this node's own repository over itself
    /// gets no feedback, effects or adorner, while a drag that carries no repository does get them.
    /// The event is marked handled either way, so ancestor handlers registered without
    /// handledEventsToo don't receive it.
    /// </summary>
    protected override void OnDropTargetDragEnter(object sender, DragEventArgs e)
    {
      if ( IsThisRepositoryDropTarget( sender, e ) )
      {
        IRepository repoDragged = DataObjectService.GetRepositoryFromDataObject( e.Data );
        if ( repoDragged == null || !repoDragged.Equals( mTreeViewItem.ViewModel.Repository ) )
        {
          UpdateDropFeedbackInfo( e.Data );

          UpdateEffects( e );

          CreateInsertionAdorner( sender, e );

          base.OnDropTargetDragEnter( sender, e );
        }
        e.Handled = true;
      }
    }

    protected override void OnDropTargetDragLeave(object sender, DragEventArgs e)
    {
      if ( IsThisRepositoryDropTarget( sender, e ) )
      {
        base.OnDropTargetDragLeave( sender, e );
      }

      // Moving the start point to MaxValue makes any later move measure a huge squared distance,
      // so no element is picked until a new press records a fresh point.
      mStartPoint = new Point(double.MaxValue, double.MaxValue);
      mIsMouseLeftButtonDown = false;
      RemoveInsertionAdorner();

      // Left unhandled so the leave still bubbles to ancestors.
      e.Handled = false;
    }

    protected override void OnDropTargetDragOver(object sender, DragEventArgs e)
    {
      if ( IsThisRepositoryDropTarget( sender, e ) )
      {
        // Unlike DragEnter, this step asks the drop-target advisor whether the data is valid.
        // Invalid data gets no feedback or adorner, but the event is still marked handled.
        if ( DropTargetAdvisor.IsValidDataObject( e.Data ) )
        {
          UpdateDropFeedbackInfo( e.Data );

          UpdateEffects( e );

          CreateInsertionAdorner( sender, e );

          base.OnDropTargetDragOver( sender, e );
        }
        e.Handled = true;
      }
    }

    /// <summary>
    /// The base drop runs only for this node, but the press state and adorner are reset whatever
    /// the sender is, as in DragLeave.
    /// </summary>
    protected override void OnDropTargetDrop(object sender, DragEventArgs e)
    {
      if ( IsThisRepositoryDropTarget( sender, e ) )
      {
        base.OnDropTargetDrop( sender, e );

        e.Handled = true;
      }

      mStartPoint = new Point(double.MaxValue, double.MaxValue);
      mIsMouseLeftButtonDown = false;

      RemoveInsertionAdorner();
    }

    #endregion

    #region Private methods

    private readonly RepositoriesTreeViewItem mTreeViewItem;
    /// <summary>
    /// Null while no drag hovers over the node. CreateInsertionAdorner sets it and
    /// RemoveInsertionAdorner clears it.
    /// </summary>
    private TreeNodeInsertionAdorner mInsertionAdorner;
    private bool mIsMouseLeftButtonDown;
    private Point mStartPoint;

    /// <summary>
    /// Because this override is empty, the calls from DragEnter and DragOver leave e.Effects
    /// unchanged by this class.
    /// </summary>
    protected override void UpdateEffects(DragEventArgs e)
    {
      // Nothing to do here
    }

    /// <summary>
    /// Archive entries are tested first, so they show Extract even when Control is held; otherwise
    /// Control chooses Copy over Move. TryFindResource yields null for a missing key, which leaves
    /// no icon. The text is this node's repository name, read through its DataContext, which must
    /// be an IRepositoriesTreeNodeViewModel or the cast throws.
    /// </summary>
    private void UpdateDropFeedbackInfo(IDataObject data)
    {
      if ( data.ContainsArchiveEntries() )
      {
        DropFeedbackIcon = Application.Current.TryFindResource( "PlusIconGeometry" ) as Geometry;
        DropFeedbackOperationText = "Extract to";
      }
      else if ( Keyboard.Modifiers.HasFlag( ModifierKeys.Control ) )
      {
        DropFeedbackIcon = Application.Current.TryFindResource( "PlusIconGeometry" ) as Geometry;
        DropFeedbackOperationText = "Copy to";
      }
      else
      {
        DropFeedbackIcon = Application.Current.TryFindResource( "RightArrowOnlyIconGeometry" ) as Geometry;
        DropFeedbackOperationText = "Move to";
      }

      DropFeedbackText = ((IRepositoriesTreeNodeViewModel)mTreeViewItem.DataContext).Repository.Name.Value;
    }

    /// <summary>
    /// The sender must be the very node given to the constructor; with no node, every event is
    /// ignored.
    /// </summary>
    private bool IsThisRepositoryDropTarget(object sender, DragEventArgs e)
    {
      return (mTreeViewItem != null) && (mTreeViewItem.Equals( sender ));
    }

    /// <summary>
    /// Runs on every enter and over, but builds the adorner only once per hover. On that first
    /// build, a collapsed node that has children starts the base class's expand timer. Exceptions
    /// are logged and swallowed, so the drag goes on without an adorner.
    /// </summary>
    private void CreateInsertionAdorner(object sender, DragEventArgs e)
    {
      try
      {
        if ( mInsertionAdorner == null )
        {
          var adornerLayer = AdornerLayer.GetAdornerLayer(mTreeViewItem);
          mInsertionAdorner = new TreeNodeInsertionAdorner(InsertionPosition.Inside, mTreeViewItem, adornerLayer);
          if ( (mTreeViewItem.IsExpanded == false) && (mTreeViewItem.ChildrenCount > 0) )
          {
            CreateExpandTreeViewItemTimer();
          }
        }
      }
      catch ( Exception exc )
      {
        Log.Error(exc, "Exception thrown while trying to create insertion adorner on drag&drop over repositories");
      }
    }

    /// <summary>
    /// Also clears the feedback icon. Setting the adorner to null lets the next hover create a new
    /// one.
    /// </summary>
    private void RemoveInsertionAdorner()
    {
      DropFeedbackIcon = null;

      if ( mInsertionAdorner != null )
      {
        mInsertionAdorner.Detach();
        mInsertionAdorner = null;
      }
    }

    /// <summary>
    /// Opens this node by setting IsExpanded on it.
    /// </summary>
    protected override void ExpandTreeVIewItem()
    {
      mTreeViewItem.IsExpanded = true;
    }
    #endregion
  }
}
