using Xunit;

// The installer's configuration is one file and one static state: run one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
