// The Unity stand-in keeps static state (clock, scene, paths): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
