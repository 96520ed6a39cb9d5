using System.Runtime.CompilerServices;

// The tests follow the preview material loading, which is internal.
[assembly: InternalsVisibleTo("Connecter.Tests")]
