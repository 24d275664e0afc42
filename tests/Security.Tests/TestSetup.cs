using Xunit;

// Mono's Windows Forms runs one message loop at a time reliably, and posts to the first thread
// that ran one: the many tests that show forms and modal dialogs run one after another, on one
// thread.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]
