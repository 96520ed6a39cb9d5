/*
 * A command that moves the navigation manager one step back, enabled only while the manager
 * reports that it can go back. Initialize must be called after construction. It syncs IsEnabled,
 * subscribes to the manager's change event, and registers handlers for the "NavigateBackward"
 * named message and the mouse XButton1 release message. Dispose removes all three subscriptions. A
 * failure while navigating is caught and logged on a thread-pool task.
 */
using System.Threading.Tasks;
using Connecter.Components.Navigation;
using Connecter.Messaging;
using Connecter.UI;
using sybelio.Diagnostics;
using System;

namespace Connecter.ViewModels.Gallery.Navigation
{
  internal class NavigateBackwardViewModelCommand : ViewModelCommandBase
  {
    private readonly IMessageMediator mMessageMediator;
    private readonly INavigationManager mNavigationManager;

    public NavigateBackwardViewModelCommand(IMessageMediator messageMediator, INavigationManager navigationManager)
      : base(isEnabled: true, isVisible: true)
    {
      mMessageMediator = messageMediator;
      mNavigationManager = navigationManager;
    }

    internal void Initialize()
    {
      IsVisible = true;
      IsEnabled = mNavigationManager.CanNavigateBackward;

      mNavigationManager.CanNavigateBackwardChanged += OnCanNavigateBackwardChangedEventHandler;

      // The named message is routed straight to the base ExecuteCommand, and the same delegate is
      // passed to UnregisterHandler in Dispose.
      mMessageMediator.RegisterHandler("NavigateBackward", base.ExecuteCommand);
      mMessageMediator.RegisterHandler<MouseXButton1ReleasedMessage>(OnMouseXButton1ReleasedMessageHandler);
    }

    protected override void Execute()
    {
      try
      {
        mNavigationManager.NavigateBackward();
      }
      catch (Exception exception)
      {
        // The exception is logged from Task.Run, so writing the log does not run on the thread
        // that invoked the command.
        Task.Run(() =>
        {
          Log.Error(exception, "Error while navigating backward");
        });
      }
    }

    private void OnCanNavigateBackwardChangedEventHandler(object sender, EventArgs e)
    {
      IsEnabled = mNavigationManager.CanNavigateBackward;
    }

    private void OnMouseXButton1ReleasedMessageHandler(MouseXButton1ReleasedMessage m)
    {
      // Goes through the base ExecuteCommand, just as the named message does, rather than calling
      // Execute directly.
      ExecuteCommand();
    }

    protected override void Dispose(bool disposing)
    {
      mNavigationManager.CanNavigateBackwardChanged -= OnCanNavigateBackwardChangedEventHandler;

      mMessageMediator.UnregisterHandler("NavigateBackward", base.ExecuteCommand);
      mMessageMediator.UnregisterHandler<MouseXButton1ReleasedMessage>(OnMouseXButton1ReleasedMessageHandler);
    }
  }
}
