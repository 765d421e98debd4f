using Xunit;

// The native stand-ins keep process-wide state without locks, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
