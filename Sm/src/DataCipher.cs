using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sm
{
    /// <summary>
    /// Stand-in for the maker's cipher, which the shell uses for the licence (VerifyLicense, the
    /// activation window) and for the connection password it stores in Config.xml. That cipher, its
    /// keys and the licence file's format are not part of the source: each of their members throws
    /// NotSupportedException, so no licence can be made or read and code that reaches one stops there.
    /// The MD5 of a file or of bytes, the UTF-8 bytes of a key and the protected-value file encoding
    /// (Crypt/Encode/Decode, which the shell writes and reads back itself) are ordinary code.
    /// </summary>
    public static class DataCipher
    {
        private static NotSupportedException NotInSource()
        {
            return new NotSupportedException("the maker's cipher (DataCipher), which the licence and the stored connection password use, is not part of the source");
        }

        public static string EncryptString(string text, string key, int level)
        {
            throw NotInSource();
        }

        public static string Decrypt(string text, string key = "", int level = 0, int keep = 1)
        {
            throw NotInSource();
        }

        public static byte[] Decrypt(byte[] data, byte[] key, int level, int keep)
        {
            throw NotInSource();
        }

        /// <summary>The text of decoded licence bytes.</summary>
        public static string Unpack(byte[] data)
        {
            throw NotInSource();
        }

        /// <summary>The registration table held in the licence's text.</summary>
        public static DataTable ToDataTable(string text)
        {
            throw NotInSource();
        }

        public static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>The MD5 of the bytes as 32 lower-case hex digits.</summary>
        public static string ComputeHash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(data ?? new byte[0])) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>The MD5 of the file at path, as ComputeHash.</summary>
        public static string toString(string path)
        {
            return ComputeHash(File.ReadAllBytes(path));
        }

        /// <summary>Swaps each character with its mirror in 32..255, so applying it twice gives the text back.</summary>
        public static string Crypt(string text)
        {
            StringBuilder sb = new StringBuilder(text ?? "");
            for (int i = 0; i < sb.Length; i++)
                if (sb[i] >= 32 && sb[i] <= 255) sb[i] = (char)(287 - sb[i]);
            return sb.ToString();
        }

        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? ""));
        }
    }
}
