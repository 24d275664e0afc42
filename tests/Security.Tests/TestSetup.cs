using Xunit;

// Mono's Windows Forms runs one message loop at a time reliably: the many tests that show forms
// and modal dialogs run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
