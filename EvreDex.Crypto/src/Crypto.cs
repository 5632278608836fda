using System.Security.Cryptography;
using System.Text;

namespace EvreDex.Crypto
{
    public class Crypto
    {
        /// <summary>
        /// A new RSA key pair, as .NET's XML key strings: publicKey holds the modulus and exponent,
        /// privateKey the whole pair. The callers store both (CryptoDES-encrypted) and hand the
        /// public one out.
        /// </summary>
        public static void CreateRSAKeys(ref string publicKey, ref string privateKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                rsa.PersistKeyInCsp = false;
                publicKey = rsa.ToXmlString(false);
                privateKey = rsa.ToXmlString(true);
            }
        }

        /// <summary>The MD5 digest of the text's UTF-8 bytes, as 32 lower-case hex digits.</summary>
        public static string Encode(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
