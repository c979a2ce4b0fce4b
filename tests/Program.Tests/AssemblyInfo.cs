// The programs under test serve on their fixed ports (9481-9483) and share one broker and one Node-RED:
// their collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
