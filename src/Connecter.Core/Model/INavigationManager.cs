/*
 * Contract for back and forward navigation, with availability flags, a change event per flag and
 * navigate methods that return a bool.
 */
using System;

namespace Connecter.Model
{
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
