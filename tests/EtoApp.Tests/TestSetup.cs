// The program keeps process-wide state (Config.server, the core's current model and dispatch, the
// shared-memory queue "tmsl"), as it runs one core per process: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
