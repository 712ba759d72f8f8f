// GDI+ text measurement under Mono is not thread-safe, so the tests that make controls run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
