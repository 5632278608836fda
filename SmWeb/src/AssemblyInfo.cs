using System.Runtime.CompilerServices;

// TaxInfo's reading of the lookup details is tested without a window.
[assembly: InternalsVisibleTo("Tests")]
