/*
 * Reads an embedded text resource from the executing assembly, and computes 100 modulo a positive
 * divisor.
 */
using System.IO;

namespace SysLib
{
    internal class EmbeddedTextHelper
    {
        internal static string ReadEmbeddedText(string resourceName)
        {
            string text = "";
            
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // A name with no matching resource yields a null stream, which the StreamReader
            // constructor rejects with an exception.
            Stream resourceStream = assembly.GetManifestResourceStream(resourceName);
            
            try
            {
                StreamReader txtStreamReader = new StreamReader(resourceStream);
                try {
                    text = txtStreamReader.ReadToEnd();
                } finally {
                    if (txtStreamReader != null) txtStreamReader.Dispose();
                }
            }
            finally {
                if (resourceStream != null) resourceStream.Dispose();
            }
            

            return text;
        }

        internal static int HundredModulo(int divisor)
        {
            // Non-positive divisors give -1; for example, divisor 7 gives 100 % 7 = 2.
            if (divisor <= 0) return -1;
            else return 100 % divisor;
        }
    }
}
