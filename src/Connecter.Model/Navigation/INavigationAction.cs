using System;
using System.Linq;

namespace Connecter.Model.Navigation
{
    /// <summary>
    /// Defines an interface between the UI and state service.
    /// All actions are expected to be valid from the constructor.
    /// </summary>
    internal interface INavigationAction : IEquatable<INavigationAction>, IDisposable
    {
        /// <summary>
        /// Returns true if this action is currently valid. For example, if the GoTo 
        /// action is to a Location, but the Location is no longer in history, the 
        /// action will no longer be valid.
        /// </summary>
        bool IsValid { get; }
        
        /// <summary>
        /// Returns true if this action should be passed over rather than run. This is kept apart
        /// from IsValid, so an action may still be valid and yet be skipped. The interface does not
        /// derive either flag from the other, so code that steps through history reads each one on
        /// its own.
        /// </summary>
        bool ShouldSkipAction { get; }

        /// <summary>
        /// Returns true if this action is currently running.
        /// </summary>
        bool IsExecuting { get; }

        /// <summary>
        /// Called when an action is about to be executed.
        /// </summary>
        event EventHandler ActionStarted;

        /// <summary>
        /// Called when an action has finished being executed.
        /// </summary>
        event EventHandler ActionFinished;

        /// <summary>
        /// Returns true if the navigation action is in this state
        /// </summary>
        bool IsStateServiceInThisActionState();
        
        /// <summary>
        /// Execute the action
        /// </summary>
        bool Execute();

        /// <summary>
        /// Called when navigation has occured to the state service that this action is
        /// associated with. All initialisation should occur prior to this call.
        /// </summary>
        void OnNavigatedTo();

        /// <summary>
        /// Called when moving away from a location. This is a good point
        /// to de-intialise any location specific information.
        /// </summary>
        void OnNavigatedFrom();
    }
}
