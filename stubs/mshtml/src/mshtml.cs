// Stand-in for the COM interop assembly mshtml (the MSHTML document object model), written for this
// project because it comes only from Windows. Only the members the callers use: the page a
// WebBrowser holds is a COM object on Windows, so reading it through this stand-in throws.
using System;

namespace mshtml
{
    public interface IHTMLElement
    {
        string innerHTML { get; set; }
    }

    public class HTMLDocumentClass
    {
        public IHTMLElement body
        {
            get { throw new PlatformNotSupportedException("mshtml (the WebBrowser's COM document) is not available here: it needs Windows."); }
        }
    }
}
