using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sm
{
    /// <summary>
    /// The shell's cipher for stored secrets (the connection password in Config.xml) and for the
    /// licence file format. Text is shifted character by character against a key within the
    /// printable range 32..255 (a two-character random prefix, filler characters between the pairs
    /// and a 'é' check mark guard it); bytes are added to the key bytes modulo 256 with filler bytes
    /// between the pairs. The licence file decodes to the XML of a DataTable.
    /// </summary>
    public static class DataCipher
    {
        private static readonly Random random = new Random();

        /// <summary>direction 1 encrypts, 0 decrypts (the stored connection password).</summary>
        public static string Process(string text, string key, int direction)
        {
            return direction == 1 ? Encrypt(text, key, 1) : Decrypt(text, key, 0);
        }

        /// <summary>Encrypts text for storing; level is the filler rate (2 or more, smaller values use 5).</summary>
        public static string Encrypt(string text, string key, int level)
        {
            return EncryptString(text, key, level);
        }

        public static string EncryptString(string text, string key, int level)
        {
            if (string.IsNullOrEmpty(text) || text.Trim() == "") return "";
            int mod = Mod(level);
            string mixed = Scatter(text, mod);
            mixed = "" + (char)(65 + random.Next(60)) + (char)(65 + random.Next(60))
                + mixed.Substring(0, mixed.Length - 1) + 'é' + mixed.Substring(mixed.Length - 1);
            return Shift(mixed, key, 1);
        }

        public static string Decrypt(string text)
        {
            return Decrypt(text, "", 0);
        }

        public static string Decrypt(string text, string key, int level)
        {
            return Decrypt(text, key, level, 1);
        }

        /// <summary>Reverses EncryptString; a text whose check mark is missing gives "@@@@@@@@@".</summary>
        public static string Decrypt(string text, string key, int level, int keep)
        {
            text = (text ?? "").Trim();
            if (text.Length < 3) return "";
            string plain = Shift(text, key, -1);
            if (plain[plain.Length - 2] != 'é') return new string('@', 9);
            plain = plain.Substring(2, plain.Length - 4) + plain.Substring(plain.Length - 1);
            return Gather(plain, Mod(level));
        }

        /// <summary>Decodes licence bytes; null for fewer than three bytes.</summary>
        public static byte[] Decrypt(byte[] data, byte[] key, int level, int keep)
        {
            if (data == null || data.Length < 3) return null;
            return Gather(AddKey(data, key, -1), Mod(level));
        }

        public static byte[] DecryptFile(byte[] data, byte[] key, int level, int keep)
        {
            return Decrypt(data, key, level, keep);
        }

        public static byte[] DeriveKey(string key)
        {
            return Bytes(key);
        }

        public static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>The text of decoded licence bytes.</summary>
        public static string Unpack(byte[] data)
        {
            return data == null ? "" : Encoding.UTF8.GetString(data);
        }

        public static string Decompress(byte[] data)
        {
            return Unpack(data);
        }

        /// <summary>The DataTable written as XML (with its schema) in the licence text; null if it is not one.</summary>
        public static DataTable ToDataTable(string xml)
        {
            DataTable table = new DataTable();
            try { table.ReadXml(new StringReader(xml)); }
            catch (Exception) { return null; }
            return table;
        }

        public static DataTable BinaryToDataTable(string xml)
        {
            return ToDataTable(xml);
        }

        /// <summary>The MD5 of the bytes as 32 lower-case hex digits.</summary>
        public static string ComputeHash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return ToHex(md5.ComputeHash(data ?? new byte[0]));
        }

        /// <summary>The MD5 of the file at path, as ComputeHash.</summary>
        public static string toString(string path)
        {
            return ComputeHash(File.ReadAllBytes(path));
        }

        public static string toString(byte[] data)
        {
            return ComputeHash(data);
        }

        /// <summary>The bytes of the file at path.</summary>
        public static byte[] ConvertStringToBytes(string path)
        {
            return File.ReadAllBytes(path);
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

        private static int Mod(int level)
        {
            return level < 2 ? 5 : level;
        }

        // Shifts each character of text by the key's character at the same place (cycling), within 32..255.
        private static string Shift(string text, string key, int sign)
        {
            if (string.IsNullOrEmpty(key)) key = " ";
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                int c = text[i] - 32, k = (key[i % key.Length] & 0xFF) - 32;
                sb.Append((char)(((c + sign * k) % 224 + 224) % 224 + 32));
            }
            return sb.ToString();
        }

        // After each pair of characters, 1 + (c1 + c2) % mod filler characters are inserted.
        private static string Scatter(string text, int mod)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i += 2)
            {
                if (i + 1 >= text.Length) { sb.Append(text[i]); break; }
                sb.Append(text[i]).Append(text[i + 1]);
                for (int j = 0, n = 1 + ((text[i] & 0xFF) + (text[i + 1] & 0xFF)) % mod; j < n; j++)
                    sb.Append((char)(32 + random.Next(224)));
            }
            return sb.ToString();
        }

        private static string Gather(string text, int mod)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; )
            {
                sb.Append(text[i]);
                if (i + 1 >= text.Length) break;
                sb.Append(text[i + 1]);
                i += 2 + 1 + ((text[i] & 0xFF) + (text[i + 1] & 0xFF)) % mod;
            }
            return sb.ToString();
        }

        private static byte[] AddKey(byte[] data, byte[] key, int sign)
        {
            if (key == null || key.Length == 0) key = new byte[] { 0 };
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)((data[i] + 256 + sign * key[i % key.Length]) % 256);
            return result;
        }

        private static byte[] Gather(byte[] data, int mod)
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < data.Length; )
            {
                byte c1 = data[i], c2 = i + 1 < data.Length ? data[i + 1] : (byte)0;
                ms.WriteByte(c1);
                if (c2 != 0) ms.WriteByte(c2);
                i += 2 + 1 + (c1 + c2) % mod;
            }
            return ms.ToArray();
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
