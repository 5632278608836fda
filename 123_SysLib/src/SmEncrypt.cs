/*
 * Static helpers for reversible byte and character scrambling, MD5 hex hashing, UTF-8 conversion
 * and number-to-text encoding. The scrambling helpers use a fixed class-level key, appended to any
 * caller key. MixBytes and ApplyCharCipher shift each value by a cycled key value, with the sign
 * set by a direction argument, and ApplyXorCipher XORs with key characters. Transform chains
 * MixBytes with SampleBytes, so only a sparse subset of the mixed bytes is kept. ApplyRounds
 * rewrites text with the character table func, and ToAlphabetString writes numbers in the base of
 * charSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using App;

namespace SysLib
{
    class SmEncrypt
    {
        /// <summary>
        /// Alphabet of 66 digits for ToAlphabetString; index 0 is 'a', so zero encodes as "a".
        /// </summary>
        private static readonly char[] charSet = "aBcDeFgHiJkLmNoPqRsTuVwXyZAbCdEfGhIjKlMnOpQrStUvWxYzXyZabcdefghijk".ToArray();
        private static readonly int charSetLength = charSet.Length;
        private static readonly string api_sService_Key = "YOUR_CIPHER_KEY";
        private static readonly string[] func = { StringTable.ReadString(156), StringTable.ReadString(185), StringTable.ReadString(220), StringTable.ReadString(255), StringTable.ReadString(278), StringTable.ReadString(301), StringTable.ReadString(336), StringTable.ReadString(371), StringTable.ReadString(394), StringTable.ReadString(417), StringTable.ReadString(428), StringTable.ReadString(439), StringTable.ReadString(442), StringTable.ReadString(445), StringTable.ReadString(456) };

        public SmEncrypt()
        {
        }
        #region "加解密相關"
        internal static byte[] GetUtf8Bytes(string s)
        {
            System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
            return utf8.GetBytes(s);
        }

        internal static string DecodeUtf8(byte[] b)
        {
            string result;
            System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
            result = utf8.GetString(b);
            return result;
        }

        /// <summary>
        /// Works on a copy and adds each cycled key byte (direction above 0) or subtracts it (any
        /// other value), modulo 256. Byte 250 with key 10 gives 4 going forward, and 4 with
        /// direction 0 gives 250 back.
        /// </summary>
        internal static byte[] MixBytes(byte[] str, byte[] key, int direction)
        {
            direction = (direction > 0) ? 1 : -1;
            byte[] imgtmp = new byte[str.Length];
            byte[] barray = new byte[key.Length];
            Array.Copy(str, imgtmp, str.Length);
            Array.Copy(key, barray, key.Length);
            for (int i = 0; i < imgtmp.Length; i++)
            {
                byte t = barray[i % barray.Length];
                imgtmp[i] = (byte)((256 + imgtmp[i] + direction * t) % 256);
            }
            return imgtmp;
        }

        /// <summary>
        /// Here direction 0 adds key characters and any other value subtracts them, the reverse of
        /// MixBytes. Each result stays in the 224-value range 32..255: 'A' (65) with key '!' (33)
        /// and direction 0 gives 66, which is 'B'.
        /// </summary>
        internal static string ApplyCharCipher(string StrA, string StrB, int direction)
        {
            char[] arrA = (StrA).ToCharArray();
            char[] arrB = (StrB.Trim() + api_sService_Key).ToCharArray();
            direction = (direction == 0) ? 1 : -1;
            string strRet = "";
            for (int i = 0; i < arrA.Length; i++)
            {
                char t = arrB[i % arrB.Length];
                char cA = arrA[i];
                char addt = (char)(((byte)cA - 32 + direction * ((byte)t - 32) + 224) % 224 + 32);
                strRet += addt;
            }
            return strRet;
        }

        /// <summary>
        /// XORs with the cycled characters of StrB plus the class key, so applying it twice with
        /// the same StrB restores the input.
        /// </summary>
        internal static byte[] ApplyXorCipher(byte[] StrA, string StrB = "")
        {
            char[] arrB = (StrB.Trim() + api_sService_Key).ToCharArray();
            byte[] imgtmp = new byte[StrA.Length];
            for (int i = 0; i < StrA.Length; i++)
            {
                int t = arrB[i % arrB.Length];
                int tc = StrA[i];
                imgtmp[i] = (byte)(tc ^ t);
            }
            return imgtmp;
        }

        /// <summary>
        /// Keeps each byte and its successor, adding the successor only if it is non-zero, then
        /// jumps ahead 3 plus their sum mod digits. With digits 4 and bytes 1..8, it keeps 1,2 at
        /// index 0 and then 7,8 at index 6, returning {1,2,7,8}.
        /// </summary>
        internal static byte[] SampleBytes(byte[] b, int digits)
        {
            List<byte> ret = new List<byte>();
            int i = 0;
            byte bt = 0;
            byte next = 0;
            while (i < b.Length)
            {
                bt = b[i];
                next = (i + 1) < b.Length ? b[i + 1] : (byte)0;
                ret.Add(bt);
                if (next != 0) ret.Add(next);
                i = i + 2 + 1 + (bt + next) % digits;
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters.
        /// </summary>
        internal static string ComputeMd5Hex(byte[] b)
        {
            MD5 md5 = MD5.Create();
            byte[] decryptStr = md5.ComputeHash(b);
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < decryptStr.Length; i++)
            {
                sBuilder.Append(decryptStr[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// For each row func[i] from 1 on, every character of that row becomes character i-1 of
        /// func[0]. Rows run in order, so later rows see the replacements made by earlier ones.
        /// </summary>
        public static string ApplyRounds(string text)
        {
            for (int i = 1; i < func.Length; i++)
            {
                for (int j = 0; j < func[i].Length; j++)
                    text = text.Replace(func[i][j], func[0][i - 1]);

            }
            return text;
        }

        internal static byte[] Transform(byte[] b, byte[] key, int digits, int length)
        {
            // Inputs shorter than 3 bytes yield null instead of an array.
            if (b.Length < 3) return null;
            byte[] xor = MixBytes(b, key, 1);
            byte[] ret = SampleBytes(xor, digits);
            return ret;
        }

        internal static int SafeModulo(int i)
        {
            // Non-positive values return -1 without dividing; otherwise the result is 100 % i, so
            // 7 gives 2.
            if (i <= 0) return -1;
            return 100 % i;
        }

        /// <summary>
        /// Writes val in base 66 with the most significant digit first. The do-while always emits
        /// at least one digit, so 0 gives "a" and 67 gives "BB".
        /// </summary>
        internal static string ToAlphabetString(long val)
        {
            List<long> r = new List<long>();
            do
            {
                long mod = val % charSetLength;
                r.Add(mod);
                val /= charSetLength;
            } while (val > 0);
            r.Reverse();
            return new string(r.Select(c => charSet[c]).ToArray());
        }
        #endregion
    }
}
