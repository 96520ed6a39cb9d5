using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Connecter.Tests")]
// The feedback program (build/ConnecterFeedback) starts 023's internal feedback code.
[assembly: InternalsVisibleTo("ConnecterFeedback")]
