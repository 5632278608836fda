// Stand-in for FastEInvoiceService (EInvoiceService), written for this project because the
// library is not available here.
using System;

namespace FastEInvoiceService
{
    public static class EInvoiceService
    {
        /// <summary>
        /// The callers decrypt passwords and keys stored in the database with the service vendor's
        /// cipher, which the project's code does not show, so no stored value can be decrypted
        /// here. The callers treat the exception as a wrong or undecryptable value.
        /// </summary>
        public static string DecryptString(string encrypted)
        {
            throw new NotSupportedException("The e-invoice service's cipher is not part of the FastEInvoiceService stand-in built for this project, so the stored value cannot be decrypted here.");
        }

        /// <summary>
        /// The other direction of the same cipher, which stores a password or key in the form
        /// DecryptString reads: not part of the source either, so nothing can be encrypted here.
        /// </summary>
        public static string EncryptString(string plain)
        {
            throw new NotSupportedException("The e-invoice service's cipher is not part of the FastEInvoiceService stand-in built for this project, so the value cannot be encrypted here.");
        }
    }
}
