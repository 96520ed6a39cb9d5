/*
 * Tree-level drag and drop behavior whose drag-source advisor and drop-target advisor are
 * dependency properties, so assigning either one unhooks the old advisor's element and hooks the
 * new one. Without the matching UseCustom flag the advisor's element must be left null, and the
 * behavior fills it with the element it is attached to. With the flag, whatever element the
 * advisor already holds is used. After that the behavior follows the advisor's change event and
 * keeps a closure that remembers which element it hooked, so it can unhook that element once the
 * advisor reports null. The drag half and the drop half mirror each other.
 */
using System;
using System.Windows;
using System.Windows.Input;
using sybelio.Diagnostics;

namespace Connecter.Interactivity
{
  public class RepositoriesTreeViewDragDropBehavior : TreeViewDragDropBehaviorBase
  {
    /// <summary>
    /// Registered with a change callback, so each assignment of a different advisor runs
    /// OnDragSourceAdvisorChanged.
    /// </summary>
    public static readonly DependencyProperty DragSourceAdvisorProperty =
      DependencyProperty.Register(nameof(DragSourceAdvisor), typeof(IDragSourceAdvisor), typeof(RepositoriesTreeViewDragDropBehavior), new PropertyMetadata( OnDragSourceAdvisorChanged ));

    public override IDragSourceAdvisor DragSourceAdvisor
    {
      get { return (IDragSourceAdvisor)GetValue( DragSourceAdvisorProperty ); }
      set { SetValue( DragSourceAdvisorProperty, value ); }
    }

    /// <summary>
    /// Unhooks the element last hooked for dragging, and is null when nothing is hooked. It
    /// captures that element because once the advisor reports a null source, the old element can no
    /// longer be read from the advisor.
    /// </summary>
    private Action detachDragSourceEvents;

    /// <summary>
    /// Order of work: unhook and unsubscribe the old advisor, then check, fill and hook the new
    /// advisor's element, then subscribe. UseCustomDragSource is read only here and in the change
    /// handler, so it must be set before the advisor; changing it later re-runs none of these
    /// checks.
    /// </summary>
    private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      // A reassignment of the same instance has nothing to unhook or hook.
      if ( args.OldValue == args.NewValue )
      {
        return;
      }

      var behavior = d as RepositoriesTreeViewDragDropBehavior;

      if ( args.OldValue != null )
      {
        var oldAdvisor = args.OldValue as IDragSourceAdvisor;
        if ( oldAdvisor.DragSource != null )
        {
          behavior.DetachDragEvents( oldAdvisor.DragSource );
        }

        oldAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
        // Cleared so that a later null from the new advisor cannot unhook the old advisor's
        // element.
        behavior.detachDragSourceEvents = null;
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

          // If the behavior is not attached yet, AssociatedObject is null and the advisor is left
          // without an element here.
          if ( behavior.AssociatedObject != null )
          {
            // The handler is subscribed only at the end, so this assignment cannot reach
            // OnDragAdvisorDragSourceChanged and hook the same element a second time.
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

        var attachedSource = newAdvisor.DragSource;
        if ( attachedSource != null )
        {
          behavior.detachDragSourceEvents = () => behavior.DetachDragEvents( attachedSource );
        }

        newAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
      }
    }

    /// <summary>
    /// Runs whenever the advisor reports a change of DragSource. A non-null source is hooked and
    /// remembered, and without the custom flag it must be the attached element or ArgumentException
    /// is thrown. A null source unhooks the remembered element, if there is one.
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
        var attachedSource = advisor.DragSource;
        detachDragSourceEvents = () => DetachDragEvents( attachedSource );
      }
      else
      {
        detachDragSourceEvents?.Invoke();
        detachDragSourceEvents = null;
      }
    }

    /// <summary>
    /// Registered with no change callback, so its value matters only when an advisor or its element
    /// changes.
    /// </summary>
    public override bool UseCustomDragSource
    {
      get { return (bool)GetValue( UseCustomDragSourceProperty ); }
      set { SetValue( UseCustomDragSourceProperty, value ); }
    }

    public static readonly DependencyProperty UseCustomDragSourceProperty =
      DependencyProperty.Register(nameof(UseCustomDragSource), typeof(bool), typeof(RepositoriesTreeViewDragDropBehavior));

    public static readonly DependencyProperty DropTargetAdvisorProperty =
      DependencyProperty.Register(nameof(DropTargetAdvisor), typeof(IDropTargetAdvisor), typeof(RepositoriesTreeViewDragDropBehavior), new PropertyMetadata( OnDropTargetAdvisorChanged ));

    public override IDropTargetAdvisor DropTargetAdvisor
    {
      get { return (IDropTargetAdvisor)GetValue( DropTargetAdvisorProperty ); }
      set { SetValue( DropTargetAdvisorProperty, value ); }
    }

    /// <summary>
    /// Drop-side counterpart of detachDragSourceEvents: it remembers the last element hooked as
    /// drop target.
    /// </summary>
    private Action detachDropTargetEvents;

    /// <summary>
    /// Same sequence as OnDragSourceAdvisorChanged, with one extra step that hands the attached
    /// element's DataContext to the advisor's feedback elements.
    /// </summary>
    private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      if ( args.OldValue == args.NewValue )
      {
        return;
      }

      var behavior = d as RepositoriesTreeViewDragDropBehavior;

      if ( args.OldValue != null )
      {
        var oldAdvisor = args.OldValue as IDropTargetAdvisor;
        if ( oldAdvisor.DropTarget != null )
        {
          behavior.DetachDropEvents( oldAdvisor.DropTarget );
        }

        oldAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
        behavior.detachDropTargetEvents = null;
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
              // The feedback elements get the attached element's DataContext, so bindings inside
              // them resolve against the same data as the tree.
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

        var attachedTarget = newAdvisor.DropTarget;
        if ( attachedTarget != null )
        {
          behavior.detachDropTargetEvents = () => behavior.DetachDropEvents( attachedTarget );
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
        var attachedTarget = advisor.DropTarget;
        detachDropTargetEvents = () => DetachDropEvents( attachedTarget );
      }
      else
      {
        detachDropTargetEvents?.Invoke();
        detachDropTargetEvents = null;
      }
    }

    public override bool UseCustomDropTarget
    {
      get { return (bool)GetValue( UseCustomDropTargetProperty ); }
      set { SetValue( UseCustomDropTargetProperty, value ); }
    }

    public static readonly DependencyProperty UseCustomDropTargetProperty =
      DependencyProperty.Register(nameof(UseCustomDropTarget), typeof(bool), typeof(RepositoriesTreeViewDragDropBehavior));

    protected override Cursor OverrideCursor
    {
      get { return Cursors.Hand; }
    }

    /// <summary>
    /// Fixed to false here, while the item behavior keeps the base value.
    /// </summary>
    protected override bool CanEnterDrag
    {
      get { return false; }
    }
  }
}
