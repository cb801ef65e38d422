using Xunit;

// The program keeps its state in statics (connection strings, the scale list, the log box), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
