using Xunit;

// The program's Logger and GlobalState are singletons that every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
