using Xunit;

// Mono's WinForms is not safe to start on several threads at once, so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
