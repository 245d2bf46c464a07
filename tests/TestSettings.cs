using Xunit;

// The Bocad, SDS2 and export tests pump WinForms messages from worker threads, which Mono's WinForms does not
// allow on two threads at once; the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
