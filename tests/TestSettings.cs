using Xunit;

// The connector tests wait on background threads and loopback sockets: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
