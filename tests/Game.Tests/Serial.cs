using Xunit;

// the engine stand-in is one device per process: tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
