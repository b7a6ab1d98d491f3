using Xunit;

// The tests share one stand-in database and one signed-in user, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
