/*
 * Disposable navigation step that reports whether it is valid, should be skipped or is executing.
 * It raises started and finished events, runs through Execute, is told when it is navigated to and
 * from, and checks against other actions whether they represent the same state.
 */
using System;

namespace Connecter.Components.Navigation
{
    internal interface INavigationAction : IDisposable
    {
        #region Properties
        bool IsValid { get; }
        bool ShouldSkipAction { get; }
        bool IsExecuting { get; }
        #endregion

        #region Events
        event EventHandler ActionStarted;
        event EventHandler ActionFinished;
        #endregion

        #region Methods
        bool IsStateServiceInThisActionState();
        bool Execute();
        void OnNavigatedTo();
        void OnNavigatedFrom();
        bool RepresentSameStateAs(INavigationAction other);
        #endregion
    }
}
