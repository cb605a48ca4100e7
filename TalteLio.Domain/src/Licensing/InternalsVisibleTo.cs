// The tests check that the licence check refuses without a key.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TalteLio.Tests")]
