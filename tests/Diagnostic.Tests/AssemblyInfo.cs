// The program's logging, globals and communications log are static, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
