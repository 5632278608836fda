using System;

namespace Sm.Common
{
    /// <summary>
    /// Stand-in for the cipher of the database names kept in the settings tables (LAN_DB_NAME,
    /// VPN_DB_NAME, DB_NAME). The program reads them but does not write them, and the cipher and its
    /// key are not part of the source: Decrypt throws NotSupportedException.
    /// </summary>
    public static class AES
    {
        public static string Decrypt(string cipherText)
        {
            throw new NotSupportedException("the cipher of the stored database names (Sm.Common.AES) is not part of the source");
        }
    }
}
