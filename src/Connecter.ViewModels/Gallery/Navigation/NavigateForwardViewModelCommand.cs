/*
 * A command that moves the navigation manager one step forward, enabled only while the manager
 * reports that it can go forward. Initialize must be called after construction to sync IsEnabled,
 * subscribe to the change event and register for the mouse XButton2 release message. Unlike the
 * backward command, it registers no named message. Dispose removes both subscriptions, and
 * navigation errors are logged on a thread-pool task.
 */
using System;
using System.Threading.Tasks;
using Connecter.Components.Navigation;
using Connecter.Messaging;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Gallery.Navigation
{
  internal class NavigateForwardViewModelCommand : ViewModelCommandBase
  {
    private readonly IMessageMediator mMessageMediator;
    private readonly INavigationManager mNavigationManager;

    public NavigateForwardViewModelCommand(IMessageMediator messageMediator, INavigationManager navigationManager)
      : base(isEnabled: true, isVisible: true)
    {
      mMessageMediator = messageMediator;
      mNavigationManager = navigationManager;
    }

    internal void Initialize()
    {
      IsVisible = true;
      // Taken once here; from then on the change handler keeps it in step with the manager.
      IsEnabled = mNavigationManager.CanNavigateForward;

      mNavigationManager.CanNavigateForwardChanged += OnCanNavigateForwardChangedEventHandler;

      mMessageMediator.RegisterHandler<MouseXButton2ReleasedMessage>(OnMouseXButton2ReleasedMessageHandler);
    }

    protected override void Execute()
    {
      try
      {
        mNavigationManager.NavigateForward();
      }
      catch (Exception exception)
      {
        Task.Run(() =>
        {
          Log.Error(exception, "Error while navigating forward");
        });
      }
    }

    private void OnCanNavigateForwardChangedEventHandler(object sender, EventArgs e)
    {
      IsEnabled = mNavigationManager.CanNavigateForward;
    }

    private void OnMouseXButton2ReleasedMessageHandler(MouseXButton2ReleasedMessage message)
    {
      ExecuteCommand();
    }

    protected override void Dispose(bool disposing)
    {
      mNavigationManager.CanNavigateForwardChanged -= OnCanNavigateForwardChangedEventHandler;

      mMessageMediator.UnregisterHandler<MouseXButton2ReleasedMessage>(OnMouseXButton2ReleasedMessageHandler);
    }
  }
}
