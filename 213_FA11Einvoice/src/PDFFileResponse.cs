/*
 * Holds the reply to a PDF file request: an error code, a description, a file name and the file
 * contents as bytes. The values are plain properties with no checks, filled by whoever
 * deserializes or builds the reply.
 */
using Newtonsoft.Json;

namespace FA11Einvoice
{
    public class PDFFileResponse
    {
        private string varerrorCode;
        private string vardescription;
        private string varfileName;
        private byte[] varfileToBytes;

        public string errorCode
        {
            get
            {
                return varerrorCode;
            }
            set
            {
                varerrorCode = value;
            }
        }

        public string description
        {
            get
            {
                return vardescription;
            }
            set
            {
                vardescription = value;
            }
        }

        public string fileName
        {
            get
            {
                return varfileName;
            }
            set
            {
                varfileName = value;
            }
        }

        /// <summary>
        /// Newtonsoft.Json reads and writes a byte[] property as a Base64 string, so the file
        /// arrives as Base64 text and is decoded into raw bytes here.
        /// </summary>
        public byte[] fileToBytes
        {
            get
            {
                return varfileToBytes;
            }
            set
            {
                varfileToBytes = value;
            }
        }

    }
}
