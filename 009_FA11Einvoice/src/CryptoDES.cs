/*
 * Turns text into Base64 triple-DES ciphertext and back using one shared static key, and makes
 * lowercase hex MD5 digests of strings. Encrypt and Decrypt derive the cipher key the same way, by
 * MD5-hashing the UTF-8 bytes of key, and use the same mode and padding. A string therefore
 * decrypts only with the key value it was encrypted under, and changing key at runtime makes
 * earlier ciphertexts unreadable.
 */
using JalroTra;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;

namespace FA11Einvoice
{
    public class CryptoDES
    {
        #region Enscription, Deacrption
        // Encrypt 
        public static string key = "<ENCRYPTION_KEY>";
        public static string Encrypt(string strText)
        {

            bool useHashing = true;
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(strText);
            if (useHashing)
            {
                MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
                //compute hash from the bytes of key
                keyArray = objMD5CryptoService.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);
            //set the secret key for the tripleDES algorithm
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            //mode of operation. there are other 4 modes. We choose ECB(Electronic code Book)
            tdes.Mode = CipherMode.ECB;
            //padding mode(if any extra byte added)
            tdes.Padding = PaddingMode.PKCS7;
            //take encrypted string as a cryptoTransform object
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            //transform the specified region of bye array to resulting bye array
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            //Return  the encrypted data into unreadabale string format
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        // Decrypt
        public static string Decrypt(string strText)
        {
            // Null or empty input yields an empty string instead of an exception; other input must
            // be valid Base64 or FromBase64String throws FormatException.
            if (string.IsNullOrEmpty(strText))
                return "";

            bool useHashing = true;
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(strText);
            if (useHashing)
            {
                MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();
                keyArray = objMD5CryptoService.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            // These settings must match Encrypt's; ciphertext made under another key usually fails
            // the padding check with a CryptographicException.
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
        public static string GetHashCode(string s)
        {
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            // Characters outside code page 1252 are replaced before hashing, so different inputs
            // can share a digest.
            byte[] inputBytes = Encoding.GetEncoding(1252).GetBytes(s);
            byte[] encriptedBytes = md5CryptoServiceProvider.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            // Each of the 16 digest bytes becomes two lowercase hex digits, giving a 32-character
            // string.
            for (int i = 0; i < encriptedBytes.Length; i++)
                sb.Append(encriptedBytes[i].ToString("x2"));
            return sb.ToString();
        }

        #endregion
    }
}
