using Xunit;

// One test class at a time: the watchdog (GALDALIA.CheckMainProgress.Plugin) and the restarter test look processes up by name, and under Mono a
// process that ends during that scan (as the helpers other tests start do) makes the scan fail.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
