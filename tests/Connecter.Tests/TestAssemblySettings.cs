using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The program's message bus and settings are static: test classes that publish through them would
// see each other's events if they ran side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Mono marks a type it once failed to load (a WPF Color field, as in TagColor) as broken for the
// rest of the run: a fixed class order keeps one run like the next.
[assembly: TestCollectionOrderer("Connecter.Tests.ByNameCollectionOrderer", "Connecter.Tests")]

namespace Connecter.Tests
{
    public class ByNameCollectionOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }
}
