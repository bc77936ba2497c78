// StVariables and StLng are static global state: test classes must not run side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
