using System;
using Xunit;

namespace Connecter.Tests.Graphics
{
    using ParameterSet = global::Sybelio.Graphics.ParameterSet;

    public class ParameterSetTests
    {
        private class Owned : IDisposable
        {
            public bool IsDisposed { get; private set; }
            public void Dispose() { IsDisposed = true; }
        }

        [Fact]
        public void TryGetFallsBackForMissingOrOtherTypedValues()
        {
            var set = new ParameterSet();
            set.Add("Factor", 0.5f);

            Assert.Equal(0.5f, set.TryGet("Factor", 1f));
            Assert.Equal(1f, set.TryGet("Missing", 1f));
            Assert.Equal(7, set.TryGet("Factor", 7));
            Assert.Throws<ArgumentException>(() => set.Add("Factor", 1f));
        }

        [Fact]
        public void OwnedValuesAreDisposedWithTheSetThatHoldsThem()
        {
            var replaced = new Owned();
            var moved = new Owned();
            var notOwned = new Owned();

            var source = new ParameterSet();
            source.Add("Moved", moved, true);
            source.Add("NotOwned", notOwned);

            var target = new ParameterSet();
            target.Add("Moved", replaced, true);

            // The moved value replaces (and disposes) the owned value of the same name.
            target.TransferParametersFrom(source);
            Assert.True(replaced.IsDisposed);
            Assert.False(source.Contains("Moved"));

            source.Dispose();
            Assert.False(moved.IsDisposed);

            target.Dispose();
            Assert.True(moved.IsDisposed);
            Assert.False(notOwned.IsDisposed);
        }
    }
}
