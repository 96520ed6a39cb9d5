using Xunit;

// The program's message bus and settings are static: test classes that publish through them would
// see each other's events if they ran side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
