using System.Collections.Generic;
using Connecter;
using Xunit;

namespace Connecter.Tests.Components
{
    // Components such as the messaging manager and the documents synchronizer register after the
    // start-up events went out and rely on ReplayLastEvent to still get them.
    public class EventReplayTests
    {
        public class Loaded : IDomainEvent
        {
            public int Number;
        }

        private readonly List<int> mReceived = new List<int>();

        private void OnLoaded(Loaded e)
        {
            mReceived.Add(e.Number);
        }

        [Fact]
        public void Late_handler_gets_only_the_last_event_with_replay_and_none_without()
        {
            var dispatcher = new EventDispatcher();
            dispatcher.Dispatch(new Loaded { Number = 1 });
            dispatcher.Dispatch(new Loaded { Number = 2 });

            var other = new EventReplayTests();
            dispatcher.RegisterHandler<Loaded>(other.OnLoaded, EventRegistrationOptions.None);
            dispatcher.RegisterHandler<Loaded>(OnLoaded, EventRegistrationOptions.ReplayLastEvent);
            Assert.Empty(other.mReceived);
            Assert.Equal(new[] { 2 }, mReceived);

            dispatcher.Dispatch(new Loaded { Number = 3 });
            Assert.Equal(new[] { 2, 3 }, mReceived);
            Assert.Equal(new[] { 3 }, other.mReceived);
        }
    }
}
