using System.Runtime.CompilerServices;

// The tests call the licence decisions of Report.Checker directly.
[assembly: InternalsVisibleTo("Tests")]
