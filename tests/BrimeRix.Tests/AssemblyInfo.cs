using Xunit;

// The tests share the stand-ins, the working directory, Console.Out and the user's files folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
