using System.Runtime.CompilerServices;

// The tests run the internal readers directly: the public reader types carry WPF signatures that
// do not load under Mono.
[assembly: InternalsVisibleTo("Connecter.Tests")]
