using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sm.Common
{
    /// <summary>
    /// AES (CBC, PKCS7) for the database names kept in the settings tables. A cipher text is the base64
    /// of a 16-byte IV followed by the encrypted UTF-8 text; the 256-bit key is derived from Passphrase
    /// with PBKDF2 (SHA-1, 1000 rounds, salt "Sm.Common.AES").
    /// </summary>
    public static class AES
    {
        public static string Passphrase = "";

        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = new Rfc2898DeriveBytes(Passphrase, Encoding.UTF8.GetBytes("Sm.Common.AES"), 1000).GetBytes(32);
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
