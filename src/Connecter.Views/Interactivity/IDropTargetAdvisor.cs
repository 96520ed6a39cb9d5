/*
 * Contract for a drop target: it tests incoming data, supplies feedback visuals for valid and
 * invalid data, reports entering, leaving and completing a drop as booleans, and exposes a
 * DropTargetChanged event.
 */
using System;
using System.Windows;

namespace Connecter.Interactivity
{
  public interface IDropTargetAdvisor
  {
    bool IsValidDataObject(IDataObject obj);

    FrameworkElement DropTarget
    {
      get;
      set;
    }

    FrameworkElement DropFeedbackForValidData
    {
      get;
    }

    FrameworkElement DropFeedbackForInvalidData
    {
      get;
    }

    bool EnterDropMode(IDataObject obj);

    bool LeaveDropMode();

    bool CompleteDrop(IDataObject obj);

    event EventHandler DropTargetChanged;
  }
}
