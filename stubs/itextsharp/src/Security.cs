// Stand-in for iTextSharp 5 (iTextSharp.text.pdf.security), written for this project because
// the library is not available here. The signature values are held as given; signing a PDF is
// not part of the stand-in and throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard
    {
        CMS
    }

    public interface IExternalSignature
    {
        string HashAlgorithm { get; }
    }

    /// <summary>A signature made with the private key of a Windows certificate.</summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            Certificate = certificate;
            HashAlgorithm = hashAlgorithm;
        }

        public X509Certificate2 Certificate { get; private set; }
        public string HashAlgorithm { get; private set; }
    }

    public static class MakeSignature
    {
        // The callers pass null for the revocation list, OCSP and time-stamp arguments, so they
        // are typed as object here.
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature,
            ICollection<Org.BouncyCastle.X509.X509Certificate> chain, object crlList, object ocspClient,
            object tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            throw new NotSupportedException(PdfReader.NotSupportedMessage);
        }
    }
}
