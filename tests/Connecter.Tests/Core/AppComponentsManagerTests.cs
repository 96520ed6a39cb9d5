using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Connecter;
using Connecter.Composition;
using Connecter.Extensibility;
using Xunit;

namespace Connecter.Tests.Core
{
    public class AppComponentsManagerTests
    {
        [Export(typeof(IApplicationComponent))]
        public class KeptComponent : ApplicationComponentBase
        {
            public int StartCount;
            public override void Start() { StartCount++; }
        }

        [Export(typeof(IApplicationComponent))]
        public class DiscardedComponent : ApplicationComponentBase
        {
            public override AppComponentInitResult Initialize() { return AppComponentInitResult.Discard; }
        }

        [Export(typeof(IApplicationComponent))]
        public class ThrowingComponent : ApplicationComponentBase
        {
            public override AppComponentInitResult Initialize() { throw new InvalidOperationException("init failed"); }
        }

        private class TestComposer : IComposer
        {
            public ComposablePartCatalog InitializeContainer()
            {
                return new TypeCatalog(typeof(KeptComponent), typeof(DiscardedComponent), typeof(ThrowingComponent));
            }

            public IEnumerable<ExportProvider> GetCustomExportProviders() { return null; }
        }

        [Fact]
        public void Only_components_whose_Initialize_keeps_them_are_started()
        {
            CompositionContainerInitializer.ApplyComposer(new TestComposer());

            AppComponentsManager.Initialize();
            AppComponentsManager.Start();

            var components = AppComponentsManager.ApplicationComponents.ToArray();
            var kept = Assert.Single(components);
            Assert.IsType<KeptComponent>(kept);
            Assert.Equal(1, ((KeptComponent)kept).StartCount);
        }
    }
}
