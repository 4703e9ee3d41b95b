using Xunit;

// The tests share the Java side, the .NET side and JavaSide's one connection: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
