using Xunit;

// Mono can crash when several test classes load assemblies at the same moment: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
