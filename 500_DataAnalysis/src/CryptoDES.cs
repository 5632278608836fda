/*
 * Encrypts and decrypts strings with Triple DES in ECB mode with PKCS7 padding. The cipher key is
 * the MD5 hash of the static key string, and the ciphertext travels as Base64 text. Both methods
 * build identical cipher settings, so Decrypt restores only strings that Encrypt produced under
 * the same key value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DataAnalysis
{
    public class CryptoDES
    {        
        /// <summary>
        /// Public, static and writable, so changing it affects both methods at once, and text
        /// encrypted under the old value no longer decrypts.
        /// </summary>
        public static string key = "CRYPTO_KEY_PLACEHOLDER";
        public static string Encrypt(string strText)
        {
            bool blnUseHashing = true;
            byte[] bytHashKey;
            byte[] bytByteArray = Encoding.UTF8.GetBytes(strText);
            if (blnUseHashing)
            {
                MD5CryptoServiceProvider objMd5 = new MD5CryptoServiceProvider();
                // MD5 always yields 16 bytes, a key length Triple DES accepts, so a key string of
                // any length fits.
                bytHashKey = objMd5.ComputeHash(Encoding.UTF8.GetBytes(CryptoDES.key));
            }
            else
                bytHashKey = Encoding.UTF8.GetBytes(CryptoDES.key);
            TripleDESCryptoServiceProvider objTripleDesCsp = new TripleDESCryptoServiceProvider();
            objTripleDesCsp.Key = bytHashKey;
            objTripleDesCsp.Mode = CipherMode.ECB;
            objTripleDesCsp.Padding = PaddingMode.PKCS7;
            ICryptoTransform objCrytpoTransform = objTripleDesCsp.CreateEncryptor();
            // PKCS7 pads up to the 8-byte block size. For example, 5 UTF-8 bytes become 8 cipher
            // bytes (12 Base64 characters), and 8 bytes become 16 because a full padding block is
            // added.
            byte[] bytEnd = objCrytpoTransform.TransformFinalBlock(bytByteArray, 0, bytByteArray.Length);
            return Convert.ToBase64String(bytEnd, 0, bytEnd.Length);
        }
        public static string Decrypt(string strText)
        {
            // Unlike Encrypt, null or empty input returns an empty string without touching the
            // cipher.
            if (string.IsNullOrEmpty(strText)) return "";
            bool blnUseHashing = true;
            byte[] bytHashKey;
            // Input that is not valid Base64 throws FormatException here. A wrong key or altered
            // data can fail the padding check in TransformFinalBlock with a
            // CryptographicException.
            byte[] bytByteArray = Convert.FromBase64String(strText);
            if (blnUseHashing)
            {
                MD5CryptoServiceProvider objMd5 = new MD5CryptoServiceProvider();
                bytHashKey = objMd5.ComputeHash(Encoding.UTF8.GetBytes(CryptoDES.key));
            }
            else
                bytHashKey = Encoding.UTF8.GetBytes(CryptoDES.key);
            TripleDESCryptoServiceProvider objTripleDesCsp = new TripleDESCryptoServiceProvider();
            objTripleDesCsp.Key = bytHashKey;
            objTripleDesCsp.Mode = CipherMode.ECB;
            objTripleDesCsp.Padding = PaddingMode.PKCS7;
            ICryptoTransform objCrytpoTransform = objTripleDesCsp.CreateDecryptor();
            byte[] bytEnd = objCrytpoTransform.TransformFinalBlock(bytByteArray, 0, bytByteArray.Length);
            return Encoding.UTF8.GetString(bytEnd);
        }
    }
}
