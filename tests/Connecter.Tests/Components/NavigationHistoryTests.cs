using System;
using System.Collections.Generic;
using Connecter.Components.Navigation;
using Xunit;

namespace Connecter.Tests.Components
{
    // The back/forward history the navigation manager keeps of folder, tag and search states.
    public class NavigationHistoryTests
    {
        private sealed class Step : INavigationAction
        {
            private readonly List<string> mExecuted;

            public Step(string state, List<string> executed, bool isValid = true)
            {
                State = state;
                mExecuted = executed;
                IsValid = isValid;
            }

            public string State { get; }
            public bool IsValid { get; }
            public bool ShouldSkipAction => false;
            public bool IsExecuting => false;
            public event EventHandler ActionStarted { add { } remove { } }
            public event EventHandler ActionFinished { add { } remove { } }
            public bool IsStateServiceInThisActionState() => false;
            public bool Execute() { mExecuted.Add(State); return true; }
            public void OnNavigatedTo() { }
            public void OnNavigatedFrom() { }
            public bool RepresentSameStateAs(INavigationAction other) => other is Step s && s.State == State;
            public void Dispose() { }
        }

        [Fact]
        public void Back_skips_a_state_that_no_longer_exists_and_forward_returns()
        {
            var executed = new List<string>();
            var history = new NavigationActionsHistory(10);
            history.InsertAction(new Step("A", executed));
            history.InsertAction(new Step("B", executed, isValid: false));
            history.InsertAction(new Step("C", executed));

            Assert.True(history.MoveBackward());
            Assert.Equal(new[] { "A" }, executed);
            Assert.Equal(2, history.ActionsCount);

            Assert.True(history.MoveForward());
            Assert.Equal(new[] { "A", "C" }, executed);
        }

        [Fact]
        public void Removing_a_stale_state_between_two_equal_ones_drops_the_earlier_duplicate()
        {
            var executed = new List<string>();
            var history = new NavigationActionsHistory(10);
            history.InsertAction(new Step("A", executed));
            history.InsertAction(new Step("gone", executed, isValid: false));
            history.InsertAction(new Step("A", executed));

            Assert.False(history.MoveBackward());
            Assert.Empty(executed);
            Assert.Equal(1, history.ActionsCount);
            Assert.False(history.CanMoveBackward);
        }

        [Fact]
        public void A_failed_forward_move_keeps_the_state_at_the_cursor_current()
        {
            var executed = new List<string>();
            var history = new NavigationActionsHistory(10);
            history.InsertAction(new Step("A", executed));
            history.InsertAction(new Step("B", executed));
            history.InsertAction(new Step("gone", executed, isValid: false));

            Assert.True(history.MoveBackward());
            Assert.False(history.MoveForward());
            Assert.Equal("B", ((Step)history.CurrentAction).State);
        }

        [Fact]
        public void At_capacity_the_oldest_state_goes()
        {
            var executed = new List<string>();
            var history = new NavigationActionsHistory(2);
            history.InsertAction(new Step("A", executed));
            history.InsertAction(new Step("B", executed));
            history.InsertAction(new Step("C", executed));

            Assert.Equal(2, history.ActionsCount);
            Assert.True(history.MoveBackward());
            Assert.Equal(new[] { "B" }, executed);
            Assert.False(history.CanMoveBackward);
        }
    }
}
