using System;
using Connecter.Messaging;
using Xunit;

namespace Connecter.Tests.Core
{
    public class MessageMediatorTests
    {
        private class FolderMessage { public string Path; }

        [Fact]
        public void AStringSentAloneReachesTheHandlersOfThatKey_ATypedMessageItsTypeHandlers()
        {
            var mediator = new MessageMediator(null);
            var restarts = 0;
            string folder = null;
            Action onRestart = () => restarts++;
            mediator.RegisterHandler("RestartApplicationMessage", onRestart);
            mediator.RegisterHandler<FolderMessage>(m => folder = m.Path);

            Assert.True(mediator.SendMessage<string>("RestartApplicationMessage"));
            Assert.False(mediator.SendMessage<string>("OtherMessage"));
            Assert.True(mediator.SendMessage(new FolderMessage { Path = "a/b" }));
            Assert.Equal(1, restarts);
            Assert.Equal("a/b", folder);

            mediator.UnregisterHandler("RestartApplicationMessage", onRestart);
            Assert.False(mediator.SendMessage<string>("RestartApplicationMessage"));
            Assert.Equal(1, restarts);
        }

        [Fact]
        public void AKeyedMessageCarriesItsPayload_AndUnregisteringAViewDropsItsHandlers()
        {
            var mediator = new MessageMediator(null);
            var received = 0;
            mediator.RegisterHandler<int>("Count", n => received += n);
            Assert.True(mediator.SendMessage("Count", 5));
            Assert.Equal(5, received);

            var view = new Counter();
            mediator.RegisterHandler("Tick", view.Tick);
            mediator.Unregister(view);
            Assert.False(mediator.SendMessage<string>("Tick"));
            Assert.Equal(0, view.Ticks);
        }

        private class Counter
        {
            public int Ticks;
            public void Tick() { Ticks++; }
        }
    }
}
