using Xunit;

// WinForms under Mono keeps one UI state per process: the screens are tested one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
