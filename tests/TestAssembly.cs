using Xunit;

// Hosts (one native runtime per process) and the stand-ins' WTF_STANDIN_DIR are process-wide, so
// no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
