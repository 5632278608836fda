using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tests
{
    public class EvreDexTests
    {
        [Fact]
        public void CreatedRsaKeysEncryptWithThePublicAndDecryptWithThePrivate()
        {
            string publicKey = "", privateKey = "";

            EvreDex.Crypto.Crypto.CreateRSAKeys(ref publicKey, ref privateKey);

            Assert.DoesNotContain("<D>", publicKey);
            Assert.Contains("<D>", privateKey);
            byte[] secret;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                secret = rsa.Encrypt(Encoding.UTF8.GetBytes("Khóa bí mật"), false);
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                Assert.Equal("Khóa bí mật", Encoding.UTF8.GetString(rsa.Decrypt(secret, false)));
            }
        }
    }
}
