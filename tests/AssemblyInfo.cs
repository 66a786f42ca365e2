using Xunit;

// The tests share one registry, certificate store and console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
