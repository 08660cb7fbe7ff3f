// The program keeps display units and the active model in static state, and WinForms under Mono
// is not safe across threads: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
