using System.Runtime.CompilerServices;

// The allocation helpers (PhanBo.ToDec/ToS, DataTemp) are tested without loading any WPF type.
[assembly: InternalsVisibleTo("Tests")]
