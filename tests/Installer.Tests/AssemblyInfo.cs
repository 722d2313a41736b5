using Xunit;

// The tests share Global's static state and the files extracted to the temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
