/*
 * Toolbar view model that owns the backward, forward and up commands and decides whether the
 * toolbar itself is shown. It subscribes to both navigation-availability events in its
 * constructor. Initialize must still be called: it sets the starting visibility and initializes
 * each command, and each command sets up its own subscriptions there. OnDispose removes the
 * toolbar's two event handlers.
 */
using Connecter.Components.Navigation;
using INavigationManager = Connecter.Components.Navigation.INavigationManager; // the one 005 NavigationManager exports
using Connecter.Messaging;
using Connecter.Model;

namespace Connecter.ViewModels.Gallery.Navigation
{
  internal class NavigationToolbarViewModel : BaseViewModel
  {
    private readonly INavigationManager mNavigationManager;

    private bool mIsVisible;

    public bool IsVisible
    {
      get { return mIsVisible; }
      set
      {
        // Skips the change notification when the value is unchanged, so repeated refreshes with
        // the same result raise nothing.
        if (mIsVisible == value) { return; }

        mIsVisible = value;
        OnPropertyChanged("IsVisible");
      }
    }

    public NavigateBackwardViewModelCommand NavigateBackwardCommand { get; private set; }
    public NavigateForwardViewModelCommand NavigateForwardCommand { get; private set; }
    public NavigateUpViewModelCommand NavigateUpCommand { get; private set; }

    public NavigationToolbarViewModel(IMessageMediator messageMediator, INavigationManager navigationManager, ICurrentStateService currentStateService)
    {
      mNavigationManager = navigationManager;

      NavigateBackwardCommand = new NavigateBackwardViewModelCommand(messageMediator, navigationManager);
      NavigateForwardCommand = new NavigateForwardViewModelCommand(messageMediator, navigationManager);
      NavigateUpCommand = new NavigateUpViewModelCommand(currentStateService);

      mNavigationManager.CanNavigateForwardChanged += CanNavigateChangedEventHandler;
      mNavigationManager.CanNavigateBackwardChanged += CanNavigateChangedEventHandler;
    }

    public void Initialize()
    {
      RefreshVisibility();

      NavigateUpCommand.Initialize();
      NavigateBackwardCommand.Initialize();
      NavigateForwardCommand.Initialize();
    }

    private void RefreshVisibility()
    {
      // Visible while back or forward navigation is possible. Whether the up command is available
      // does not affect this.
      IsVisible = mNavigationManager.CanNavigateBackward || mNavigationManager.CanNavigateForward;
    }

    private void CanNavigateChangedEventHandler(object sender, System.EventArgs e)
    {
      RefreshVisibility();
    }

    protected override void OnDispose()
    {
      base.OnDispose();

      mNavigationManager.CanNavigateForwardChanged -= CanNavigateChangedEventHandler;
      mNavigationManager.CanNavigateBackwardChanged -= CanNavigateChangedEventHandler;
    }
  }
}
