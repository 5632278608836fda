// Stand-in for iTextSharp 5 (iTextSharp.text.pdf), written for this project because the library
// is not available here. Reading, stamping and signing PDF files is a whole engine that this
// stand-in does not have: those calls throw NotSupportedException.
using System;
using System.IO;
using iTextSharp.text;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal const string NotSupportedMessage = "PDF signing is not part of the iTextSharp stand-in built for this project.";

        public PdfReader(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (!File.Exists(filename))
                throw new FileNotFoundException("The PDF file was not found.", filename);
            throw new NotSupportedException(NotSupportedMessage);
        }

        public int NumberOfPages
        {
            get { throw new NotSupportedException(NotSupportedMessage); }
        }
    }

    public class PdfStamper
    {
        private PdfStamper()
        {
        }

        public PdfSignatureAppearance SignatureAppearance { get; private set; }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion)
        {
            throw new NotSupportedException(PdfReader.NotSupportedMessage);
        }
    }

    /// <summary>Where and how a signature is shown; it only holds the values it is given.</summary>
    public class PdfSignatureAppearance
    {
        public enum RenderingMode
        {
            DESCRIPTION
        }

        internal PdfSignatureAppearance()
        {
        }

        public Rectangle Rect { get; private set; }
        public int Page { get; private set; }
        public string FieldName { get; private set; }
        public RenderingMode SignatureRenderingMode { get; set; }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            Rect = pageRect;
            Page = page;
            FieldName = fieldName;
        }
    }
}
