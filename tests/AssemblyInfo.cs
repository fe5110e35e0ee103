// The stand-ins run in this process: tests one at a time keep the clients' one-second calls in time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
