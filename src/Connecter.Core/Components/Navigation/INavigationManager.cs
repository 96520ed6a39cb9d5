/*
 * Contract for backward and forward navigation, where each Can property has a change event that
 * lets listeners query it again.
 */
namespace Connecter.Components.Navigation
{
    using System;

    public interface INavigationManager
    {
        bool CanNavigateForward { get; }

        bool CanNavigateBackward { get; }

        event EventHandler CanNavigateForwardChanged;

        event EventHandler CanNavigateBackwardChanged;

        bool NavigateForward();

        bool NavigateBackward();
    }
}
