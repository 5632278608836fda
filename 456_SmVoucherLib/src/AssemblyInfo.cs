using System.Runtime.CompilerServices;

// The voucher text rules (VoucherText) are tested without loading any WPF type.
[assembly: InternalsVisibleTo("Tests")]
