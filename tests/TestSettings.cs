// The parts share static state (ErrMod relays, DGClient, the configuration) and Mono WinForms: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
