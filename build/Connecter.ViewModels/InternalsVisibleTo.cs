using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Connecter.Tests")]
