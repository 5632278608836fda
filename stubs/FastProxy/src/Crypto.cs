// Stand-in for the encoding of the FAST e-invoice portal, written for this project: the AES
// encoding the portal expects (key derivation, mode, IV) and the way it encodes a stored password
// are the provider's and not part of the source, so encoding stops here.
using System;

namespace FA11Einvoice
{
    public class Crypto
    {
        private const string Missing = "The FAST portal's {0} is not part of the source (FastProxy stand-in).";

        public static string AESEncrypt(string text, string key)
        {
            throw new NotSupportedException(string.Format(Missing, "AES encoding"));
        }

        /// <summary>The portal's password encoding, which InvoiceFunc.EncodeFastPassword hands on.</summary>
        public static string EncodePassword(string text)
        {
            throw new NotSupportedException(string.Format(Missing, "password encoding"));
        }
    }
}
