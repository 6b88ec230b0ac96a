// The parts keep process-wide state (trace providers, registry keys, static settings), so
// the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
