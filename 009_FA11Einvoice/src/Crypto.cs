// Stand-in: the AES encoding the FAST portal expects (key derivation, mode, IV) is not part of
// the source, so encrypting stops here.
using System;

namespace FA11Einvoice
{
    public class Crypto
    {
        public static string AESEncrypt(string text, string key)
        {
            throw new NotSupportedException("FA11Einvoice.Crypto.AESEncrypt is not part of the source.");
        }
    }
}
